/*
 * Registers a VASA provider with vCenter's storage monitoring service and returns its provider id.
 * GetProviderSpec first fetches the provider's certificate and FQDN from its config endpoint over
 * HTTPS, temporarily accepting that host's certificate, and builds the registration spec.
 * RegisterProvider then submits the spec through SmsProxy, waits up to five minutes for the task,
 * and reads back the provider info from the task result. Every failure is logged and rethrown, so
 * Passed is set only after an id is obtained.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Xml.Serialization;
using System.IO;
using System.Net.Http;
using System.ServiceModel;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Vim;
using EvveVex.SmartDeployment.Actions.Properties;
using VimApi;

namespace EvveVex.SmartDeployment.Actions.Vim
{
    public class VimRegisterVasaProviderActionResult : VimActionResult
    {
        /// <summary>
        /// The uid that vCenter assigns to the newly registered provider.
        /// </summary>
        public string ProviderId { get; set; }
    }

    public class VimRegisterVasaProviderAction : VimAction<VimRegisterVasaProviderActionResult>
    {
        /// <summary>
        /// Upper bound in seconds for the register task wait; when it expires, the task is
        /// cancelled and a TimeoutException is raised.
        /// </summary>
        private const int TaskTimeoutSec = 300;
        public string VasaProviderHost { get; set; }
        public ushort VasaProviderPort { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();
            try
            {
                // Each missing value throws at once, so only the first blank parameter is
                // reported; the exception is logged before it propagates.
                if(string.IsNullOrWhiteSpace(VasaProviderHost))
                {
                    throw new ActionParameterException("Parameter: VasaProviderHost");
                }
                if (string.IsNullOrWhiteSpace(UserName))
                {
                    throw new ActionParameterException("Parameter: UserName");
                }
                if (string.IsNullOrWhiteSpace(Password))
                {
                    throw new ActionParameterException("Parameter: Password");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            return result;
        }

        public override VimRegisterVasaProviderActionResult Execute()
        {
            var result = base.Execute() ?? new VimRegisterVasaProviderActionResult();
            try
            {
                // The spec is built before connecting to vCenter, because it carries the
                // certificate and FQDN that the provider reports about itself.
                var spec = GetProviderSpec();
                var providerInfo = RegisterProvider(spec);
                result.ProviderId = providerInfo.uid;
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            result.State = ResultState.Passed;
            return result;
        }

        private VasaProviderSpec GetProviderSpec()
        {
            // Accepts a certificate that validates normally, or any certificate on a request whose
            // host equals VasaProviderHost (case-insensitive) and whose port equals
            // VasaProviderPort.
            RemoteCertificateValidationCallback acceptProviderCert = (sender, cert, chain, sslPolicyErrors) =>
            {
                var request = sender as HttpWebRequest;
                return sslPolicyErrors == SslPolicyErrors.None ||
                    (request != null &&
                     string.Equals(request.RequestUri.Host, VasaProviderHost, StringComparison.OrdinalIgnoreCase) &&
                     request.RequestUri.Port == VasaProviderPort);
            };
            ServicePointManager.ServerCertificateValidationCallback += acceptProviderCert;

            try
            {
            using (var client = new HttpClient())
            {
                var resp = client.GetAsync(string.Format("https://{0}:{1}/dcsvasa/config/cert", VasaProviderHost, VasaProviderPort)).Result;
                resp.EnsureSuccessStatusCode();

                // The body must be a ProviderRegInfo XML document in the namespace declared on
                // that class; other content makes Deserialize throw.
                var xString = new XmlSerializer(typeof(ProviderRegInfo));

                ProviderRegInfo regInfo;
                using (var sr = new StringReader(resp.Content.ReadAsStringAsync().Result))
                {
                    regInfo = (ProviderRegInfo)xString.Deserialize(sr);
                }

                // The name comes from the resource format applied to the reported FQDN and the
                // port.
                var name = string.Format(Resources.VasaProviderNameFormat, regInfo.Fqdn, VasaProviderPort);
                // Provider name should be up to 80 characters only
                if (name.Length > 80)
                {
                    name = name.Substring(0, 80);
                }

                // The registered URL uses the FQDN the provider reports rather than
                // VasaProviderHost, and points at its version.xml metadata.
                var spec = new VasaProviderSpec
                {
                    name = name,
                    url = string.Format("https://{0}:{1}/dcsvasa/metadata/version.xml", regInfo.Fqdn, VasaProviderPort),
                    username = UserName,
                    password = Password,
                    certificate = regInfo.CertString
                };

                return spec;
            }
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback -= acceptProviderCert;
            }
        }

        private VasaProviderInfo RegisterProvider(VasaProviderSpec spec)
        {
            using (var c = SmsProxy.Connect(ComputerName, Credential))
            {
                var smgr = c.QueryStorageManager();

                var task = c.RegisterProvider(smgr, spec);
                SmsTaskInfo info;
                // WaitSmsTask returns false when the task does not finish within TaskTimeoutSec;
                // info is read only after a true return.
                if (!c.WaitSmsTask(task, TimeSpan.FromSeconds(TaskTimeoutSec), out info))
                {
                    //cancel hanged task (it eventually times out and cancels anyway)
                    try
                    {
                        // Cancellation errors are swallowed, so the timeout exception below is the
                        // one that is reported.
                        c.VimProxyClient.Client.CancelTask(task);
                    }
                    catch { }

                    throw new TimeoutException(string.Format(Resources.ProviderRegistrationTimeout, TaskTimeoutSec));
                }

                // The task state is compared to error case-insensitively. The message combines the
                // fault type name and the localized message, and either may be null.
                if (info.state.Equals("error", StringComparison.OrdinalIgnoreCase))
                {
                    var dcsHost = new Uri(spec.url).Host;
                    var vcenterHost = c.Client.Endpoint.Address.Uri?.Host;

                    throw new Exception(Resources.ProviderRegistrationFailed +
                        ". Error: " + info.error?.fault?.GetType().Name + " " + info.error?.localizedMessage + ".\r\nVASA Url: " + spec.url +
                        ".\r\nFor more information, click here");
                }

                // On success, the task result is the provider's managed object reference, which is
                // queried for its info and cast to VasaProviderInfo.
                return (VasaProviderInfo)c.QueryProviderInfo((ManagedObjectReference)info.result);
            }
        }

        /// <summary>
        /// XML shape of the reply from the provider's cert endpoint: CertString, then Fqdn, in that
        /// element order.
        /// </summary>
        [XmlType(TypeName = "ProviderRegInfo", Namespace = "http://evvevex/vasa/2.0")]
        [XmlRoot(ElementName = "ProviderRegInfo", Namespace = "http://evvevex/vasa/2.0")]
        public class ProviderRegInfo
        {
            [XmlElement(ElementName = "CertString", Order = 0)]
            public string CertString { get; set; }

            [XmlElement(ElementName = "Fqdn", Order = 1)]
            public string Fqdn { get; set; }
        }
    }
}
