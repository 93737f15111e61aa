/*
 * Checks that four certificates embedded as resources are all present in the local-machine
 * TrustedPublisher store on ComputerName, reading the store inside a delegate that
 * ImpersonateRunInstallAction runs with the prerequisite's Credential. The delegate captures
 * result, so setting its state inside the delegate is what Execute returns; the result becomes
 * Successful only when every certificate is found, otherwise its state stays as it came from the
 * base or the constructor.
 */
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace EvveVex.SmartDeployment.Actions.Validation
{
 public class CertificatePrerequisite : RemotePrerequisite<CertificateResult>
 {
  public override CertificateResult Execute()
  {
   var result = base.Execute() ?? new CertificateResult();

   // Builds a remote store path such as \\host1\TrustedPublisher from the computer name and the
   // enum value's name.
   var storeName = String.Format(@"\\{0}\{1}", ComputerName, StoreName.TrustedPublisher);

   var certificates = new[]
   {
    new X509Certificate2(Properties.Resources.CertificateSHA1),
    new X509Certificate2(Properties.Resources.CertificateSHA2),
    new X509Certificate2(Properties.Resources.CertificateSHA1U1),
    new X509Certificate2(Properties.Resources.Certificate_2023_07_07)
   };

   System.Action delegated = () =>
   {
    using (var store = new X509Store(storeName, StoreLocation.LocalMachine))
    {
     store.Open(OpenFlags.ReadOnly);

     if (certificates.All(c => store.Certificates.Contains(c)))
     {
      result.State = ResultState.Successful;
     }

     store.Close();
    }
   };

   var installer = new ImpersonateRunInstallAction
   {
    Delegate = delegated,
    Credential = Credential
   };

   try
   {
    installer.Execute();
   }
   catch (Exception e)
   {
    DeploymentLog.Write(e);
    // Rethrowing after logging makes a store that cannot be opened fail the call rather than
    // return a result.
    throw;
   }

   return result;
  }
 }
}
