/*
 * Checks whether a certificate with a given thumbprint is installed on a remote machine by
 * searching that machine's local-machine Root store and then its AuthRoot store. The search runs
 * as a delegate handed to ImpersonateRunInstallAction together with this prerequisite's
 * Credential. The delegate sets Success on the shared result only when it finds a match. Any
 * exception from the impersonated run is logged and rethrown.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    public class CertificatAuthorityeResult : RemotePrerequisiteResult
    {

    }

    public class CertificateAuthorityPrerequisite : RemotePrerequisite<CertificatAuthorityeResult>
    {
        public string Thumbprint { get; set; }

        public override CertificatAuthorityeResult Execute()
        {
            CertificatAuthorityeResult result = base.Execute() ?? new CertificatAuthorityeResult();
            // Store names take the form \\computer\store, so X509Store opens the store on the
            // named remote machine rather than a local one.
            string[] storeNames = new string[]
            {
                string.Format(@"\\{0}\{1}", ComputerName, StoreName.Root),
                string.Format(@"\\{0}\{1}", ComputerName, StoreName.AuthRoot)
            };

            System.Action handler = () =>
            {
                foreach (string storeName in storeNames)
                {
                    using (X509Store store = new X509Store(storeName, StoreLocation.LocalMachine))
                    {
                        store.Open(OpenFlags.ReadOnly);

                        // Passing false means expired or otherwise invalid certificates still
                        // count as a match.
                        if (store.Certificates.Find(X509FindType.FindByThumbprint, this.Thumbprint, false).Count > 0)
                            result.State = ResultState.Success;

                        store.Close();

                        // Stops after the first hit, so AuthRoot is not opened once Root already
                        // holds the certificate.
                        if (result.State == ResultState.Success)
                            break;
                    }
                }
            };


            ImpersonateRunInstallAction action = new ImpersonateRunInstallAction { Delegate = handler, Credential = this.Credential };

            try
            {
                action.Execute();
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }
    }
}
