/*
 * Registers the MPIO device id in the registry of ComputerName through WMI's StdRegProv, appending
 * it to each multi-string value listed in MpioSupport.PointList. It adds an entry only where the
 * id is missing, so running it again writes nothing new. Errors are logged and rethrown.
 */
using System;
using System.Linq;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Logging;
using System.Management;
using System.Collections.Generic;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class MpioInstallAction : RemoteAction<MpioInstallResult>
    {
        public override MpioInstallResult Execute()
        {
            var result = base.Execute() ?? new MpioInstallResult();

            var options = new ConnectionOptions();

            // Explicit credentials are used only when a user name is set; otherwise WMI connects
            // as the current identity.
            if (Credential != null && !string.IsNullOrWhiteSpace(Credential.UserName))
            {
                options.Username = Credential.UserName;
                options.Password = Credential.Password;
            }

            var scopePath = $"\\\\{ComputerName}\\root\\cimv2";

            //CodeAnalysis suppress once UseUsingStatement
            try
            {
                var scope = new ManagementScope(scopePath, options);
                // These context values ask WMI for the 64-bit provider, so the 64-bit registry
                // view is read and written.
                scope.Options.Context.Add("__ProviderArchitecture", 64);
                scope.Options.Context.Add("__RequiredArchitecture", true);
                scope.Connect();

                using (var baseClass = new ManagementClass(scope, new ManagementPath("StdRegProv"), null))
                {
                    var prov = new StdRegProvProxy(baseClass);

                    foreach (var become in MpioSupport.PointList)
                    {
                        var current = prov.GetMultiStringValue(become.Key, become.Value);

                        // The check ignores case, so an entry already there in any casing is left
                        // as it is.
                        if (current.Contains(MpioSupport.DeviceId, StringComparer.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        // The value is rewritten with all existing entries kept, and the device id
                        // appended at the end.
                        prov.SetMultiStringValue(become.Key, become.Value,
                            new List<string>(current) { MpioSupport.DeviceId });
                    }
                }
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);

                throw;
            }

            result.State = ResultState.Success;

            return result;
        }
    }
}
