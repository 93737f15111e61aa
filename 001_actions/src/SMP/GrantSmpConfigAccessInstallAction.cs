/*
 * Grants the NetworkService account full control of the folder that holds the
 * StorageManagementProvider configuration file on ComputerName. It reads the provider's ConfigPath
 * through a management connection and requires it to be a local file path. It then rewrites the
 * folder's DACL through the same connection. Any failure is logged and rethrown, so State becomes
 * Successful only after the descriptor is written.
 */
using EvveVex.Integrations.Common.Core;
using EvveVex.Integrations.Common.Management;
using EvveVex.Integrations.Common.Management.root.CIMV2;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace EvveVex.SmartDeployment.Actions.SMP
{
    public class GrantSmpConfigAccessInstallResult : RemoteActionResult
    {
    }

    public class GrantLocalSmpConfigAccessInstallAction : RemoteAction<GrantSmpConfigAccessInstallResult>
    {
        public override GrantSmpConfigAccessInstallResult Execute()
        {
            // If the base returns no result object, a new one is created so State can be set on
            // it.
            var result = base.Execute() ?? new GrantSmpConfigAccessInstallResult();

            try
            {
                var service = ManagementProxy.Connect(ComputerName, Credential);
                var smp = service.GetProduct<StorageManagementProvider>();

                Uri uri;
                if (!Uri.TryCreate(smp.ConfigPath, UriKind.Absolute, out uri) || !uri.IsFile || !uri.IsLoopback)
                {
                    throw new Exception(string.Format(Resources.SmpConfigFileInvalidUri, smp.ConfigPath));
                }

                // Access is granted on the containing folder, C:\Smp for the path above, not on
                // the file itself.
                var path = Path.GetDirectoryName(uri.LocalPath);

                var sd = service.GetSecurityDescriptor(path);

                // The SID is built locally and handed to WMI in binary form through
                // Win32_Trustee.SID.
                var serviceSid = new SecurityIdentifier(
                    WellKnownSidType.NetworkServiceSid, null);
                var arrServiceSid = new byte[serviceSid.BinaryLength];
                serviceSid.GetBinaryForm(arrServiceSid, 0);
                var trustee = service.CreateInstance<Win32_Trustee>();
                trustee.SID = arrServiceSid;

                var serviceAce = service.CreateInstance<Win32_ACE>();
                serviceAce.AccessMask = (uint)FileSystemRights.FullControl;
                // These inheritance flags make the grant apply to subfolders and files under the
                // folder.
                serviceAce.AceFlags = AceFlags.ContainerInherit | AceFlags.ObjectInherit;
                serviceAce.AceType = AceType.AccessAllowed;
                serviceAce.Trustee = trustee;

                // The new entry goes first, followed by only the existing explicit entries;
                // inherited entries are left out of the list written back.
                sd.DACL = new Win32_ACE[] { serviceAce }.Concat(sd.DACL.Where(a => !a.IsInherited)).ToArray();
                service.SetSecurityDescriptor(path, sd);

                result.State = ResultState.Successful;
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
