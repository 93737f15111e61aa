using System;
using System.Net.Http;
using System.Text;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.VasaProvider {
    /// <summary>
    /// Syncs VASA providers.
    /// </summary>
    public class SyncVasaProviderInstallAction : EvveVex.SmartDeployment.Common.Entity.Action<SyncVasaProviderInstallResult> {
        /// <summary>
        /// Gets or sets the new VASA provider.
        /// </summary>
        public string VasaProviderHost { get; set; }

        /// <summary>
        /// Gets or sets the VASA provider port.
        /// </summary>
        public ushort Port { get; set; }

        /// <summary>
        /// Gets or sets the existing VASA provider.
        /// </summary>
        public string ExistingVasaProviderHost { get; set; }

        /// <summary>
        /// Validates action parameters. 
        /// </summary>
        /// <returns>Returns true if validation succeeds.</returns>
        /// <exception cref="ActionParameterException">The exception will thrown if non valid parameter is input.</exception>
        public override Boolean ValidateParameters() {
            // Both hosts must be non-blank. Port is not checked here.
            var ret = base.ValidateParameters();
            try {

                if(string.IsNullOrWhiteSpace(ExistingVasaProviderHost)) {
                    throw new ActionParameterException("Parameter: ExistingVasaProviderHost");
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
        /// Syncs the new VASA provider to the old VASA provider.
        /// </summary>
        /// <returns>Returns the action result.</returns>
        public override SyncVasaProviderInstallResult Execute() {
            var ret = base.Execute() ?? new SyncVasaProviderInstallResult();
            try {
                // The POST goes to the new provider. The existing provider's address travels only
                // in the body.
                var url = $"https://{VasaProviderHost}:{Port}/dcsvasa/config/syncnode".Trim();
                var vasaProviderUrl = $"https://{ExistingVasaProviderHost}:{Port}/dcsvasa/sync".Trim();
                var xmlParameter = $"<SyncNode xmlns=\"http://evvevex/vasa/2.0\"><ExistingNode>{vasaProviderUrl}</ExistingNode></SyncNode>";

                using(var client = new HttpClient()) {
                    var content = new StringContent(xmlParameter, Encoding.UTF8, "application/xml");
                    // Reading Result blocks until the response arrives. A failure inside the task
                    // surfaces as an AggregateException.
                    var result = client.PostAsync(url, content);
                    // Any non-success HTTP status throws HttpRequestException, which is logged and
                    // rethrown, so Success below is not reached.
                    result.Result.EnsureSuccessStatusCode();
                }
            } catch(Exception e) {
                DeploymentLog.Write(e);
                throw;
            }
            
            // This is reached only when the new provider accepted the sync request with a success
            // status.
            ret.State = ResultState.Success;
            return ret;
        }
    }
}
