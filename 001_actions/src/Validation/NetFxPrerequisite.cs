/*
 * Reads the .NET Framework 4 "Full" setup values from a remote machine's registry over WMI and
 * reports them. Execute builds WMI connection options from the credential, connects to the
 * StdRegProv class in the 64-bit registry view, and reads the Release and Version values through
 * StdRegProvProxy. The result becomes Ok when both reads and the version parse succeed; the
 * Version property is not consulted in that decision. Connection failures are logged and rethrown,
 * while a failed registry read only leaves the state as the base result had it.
 */
using System;

using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System.Management;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    /// <summary>
    /// Defines the Microsoft NET Framework prerequisite.
    /// </summary>
    public class NetFxPrerequisite : RemotePrerequisite<NetFxResult>
    {
        #region - Constants -

        protected const string PowerShell = "PowerShell";
        protected const string PowerShellEngine = "PowerShellEngine";

        #endregion

        #region - Construction -

        /// <summary>
        /// Constructor.
        /// </summary>
        public NetFxPrerequisite() : base()
        {
        }

        #endregion

        /// <summary>
        /// Gets the prerequisite version.
        /// </summary>
        public Version Version { get { return new Version(4, 5); } }

        public override NetFxResult Execute()
        {
            NetFxResult result = base.Execute() ?? new NetFxResult();

            ConnectionOptions connectionOptions = new ConnectionOptions();

            // With no user name the options carry no explicit credentials, so the WMI connection
            // uses the calling identity.
            if (this.Credential != null && !string.IsNullOrWhiteSpace(this.Credential.UserName))
            {
                connectionOptions.Username = this.Credential.UserName;
                connectionOptions.Password = this.Credential.Password;
            }

            string managementPath = string.Format(@"\\{0}\root\default:StdRegProv", this.ComputerName);

            try
            {
                ManagementScope scope = new ManagementScope(managementPath, connectionOptions);

                // These WMI context flags request the 64-bit provider view, so the keys are read
                // from the native registry hive rather than a redirected 32-bit one.
                scope.Options.Context.Add("__ProviderArchitecture", 64);
                scope.Options.Context.Add("__RequiredArchitecture", true);

                scope.Connect();

                // The class is bound to the scope's own path, which already names StdRegProv, so
                // no class name is passed separately.
                using (ManagementClass registry = new ManagementClass(scope, scope.Path, null))
                {

                    StdRegProvProxy stdRegProvSrvc = new StdRegProvProxy(registry);

                    bool stdRegProvSucceeded;

                    try
                    {
                        long releaseValue = stdRegProvSrvc.GetDwordValue("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full", "Release");

                        var regVersion = stdRegProvSrvc.GetStringValue("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full", "Version");

                        stdRegProvSucceeded = true;

                        // new Version throws on a malformed string, and the catch then clears the
                        // flag set just above, so a bad Version string counts like a missing key
                        // and neither Version nor Release is stored.
                        result.Version = new Version(regVersion);
                        result.Release = releaseValue;
                    }
                    catch (Exception)
                    {
                        // The exception is swallowed here on purpose: a missing key is a failed
                        // prerequisite, not an error, so it is neither logged nor rethrown.
                        stdRegProvSucceeded = false;
                    }

                    if (stdRegProvSucceeded)
                    {
                        result.State = ResultState.Ok;
                    }
                }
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
