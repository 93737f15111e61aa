/*
 * Installs a fixed set of embedded certificates into the LocalMachine TrustedPublisher store on
 * ComputerName, adding only the ones the store lacks. The store work is wrapped in a delegate and
 * run by ImpersonateRunInstallAction with the action's Credential. Failures are logged and
 * rethrown, and the result is marked Completed only when that run returns.
 */
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using EvveVex.SmartDeployment.Actions.Properties;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class CertificateInstallResult : Common.Entity.RemoteActionResult { }

    public class CertificateInstallAction : Common.Entity.RemoteAction<CertificateInstallResult>
    {
        public override CertificateInstallResult Execute()
        {
            var result = base.Execute() ?? new CertificateInstallResult();

            // Builds a remote store path, so ComputerName "srv01" gives \\srv01\TrustedPublisher.
            var storeName = $"\\\\{ComputerName}\\{StoreName.TrustedPublisher}";

            var certificates = new []
            {
                new X509Certificate2(Resources.CertificateSHA1),
                new X509Certificate2(Resources.CertificateSHA2),
                new X509Certificate2(Resources.CertificateSHA1U1),
                new X509Certificate2(Resources.Certificate_2023_07_07),
                new X509Certificate2(Resources.CertificateSHA1U1_2021_01_27),
                new X509Certificate2(Resources.EvveVex_EV_Certificate_2021_06_26),
            };

            // The store work is deferred so that it opens the store inside
            // ImpersonateRunInstallAction's Execute rather than here.
            Action under = ()=>
            {
                using (var certificateStore = new X509Store(storeName, StoreLocation.LocalMachine))
                {
                    certificateStore.Open(OpenFlags.ReadWrite);

                    foreach (var certificate in certificates)
                    {
                        // Certificates already in the store are skipped, so reruns add no
                        // duplicates.
                        if (!certificateStore.Certificates.Contains(certificate))
                        {
                            certificateStore.Add(certificate);
                        }
                    }

                    certificateStore.Close();
                }
            };

            try
            {
                new ImpersonateRunInstallAction { Delegate = under, Credential = Credential }.Execute();
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            
            // This line runs only if the delegate run did not throw.
            result.State = Common.Entity.ResultState.Completed;

            return result;
        }
    }
}
