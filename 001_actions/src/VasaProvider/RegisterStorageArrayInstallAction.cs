using System;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.VasaProvider {
    /// <summary>
    /// Represents a storage array registration result.
    /// </summary>
    public class RegisterStorageArrayInstallResult : ActionResult { }

    /// <summary>
    /// Registers storage arrays to the VASA provider.
    /// </summary>
    public class RegisterStorageArrayInstallAction : EvveVex.SmartDeployment.Common.Entity.Action<RegisterStorageArrayInstallResult> {
        /// <summary>
        /// Gets or sets the storage array.
        /// </summary>
        public string StorageArrayHost { get; set; }
        /// <summary>
        /// Gets or sets the VASA provider.
        /// </summary>
        public string VasaProviderHost { get; set; }
        /// <summary>
        /// Gets or sets the VASA provider port.
        /// </summary>
        public ushort Port { get; set; }

        /// <summary>
        /// Validates action parameters. 
        /// </summary>
        /// <returns>Returns true if validation succeeds.</returns>
        /// <exception cref="ActionParameterException">The exception will thrown if non valid parameter is input.</exception>
        public override Boolean ValidateParameters() {
            // Both hosts must be non-blank. Port is not checked here.
            var ret = base.ValidateParameters();
            try {

                if(string.IsNullOrWhiteSpace(StorageArrayHost)) {
                    throw new ActionParameterException("Parameter: StorageArrayHost");
                }
                
                if(string.IsNullOrWhiteSpace(VasaProviderHost)) {
                    throw new ActionParameterException("Parameter: VasaProviderHost");
                }

                return ret;
            } catch(Exception e) {
                DeploymentLog.Write(e);
                throw;
            }
        }

        /// <summary>
        /// Registers the storage array to the VASA provider.
        /// </summary>
        /// <returns>Returns the action result.</returns>
        public override RegisterStorageArrayInstallResult Execute() {
            var ret = base.Execute() ?? new RegisterStorageArrayInstallResult();
            try {

                var url = $"https://{VasaProviderHost}:{Port}/dcsvasa/config/arrays".Trim();
                var xmlParameter = $"<StorageRecord xmlns=\"http://evvevex/vasa/2.0\"><Priority>5</Priority><Endpoints>{StorageArrayHost}</Endpoints></StorageRecord>";

                using(var client = new HttpClient()) {
                    var content = new StringContent(xmlParameter, Encoding.UTF8, "application/xml");
                    // Reading Result blocks until the response arrives. A failure inside the task
                    // surfaces as an AggregateException.
                    var result = client.PostAsync(url, content);
                    // Any non-success HTTP status throws HttpRequestException, which is logged and
                    // rethrown, so the registration is never reported as a success.
                    result.Result.EnsureSuccessStatusCode();
                }

            } catch(Exception e) {
                DeploymentLog.Write(e);
                throw;
            }
            
            // This is reached only when the POST returned a success status. Any earlier failure
            // has already rethrown.
            ret.State = ResultState.Success;
            return ret;
        }
    }
}
