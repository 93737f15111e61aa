/*
 * Tests whether ComputerName can be reached with Credential, first over WMI and then through the
 * administrative share. Execute runs the WMI probe, which also captures system information, and
 * then the share probe. It reports Success only when both probes pass or are switched off. Each
 * probe either returns true or throws. Access, WMI and COM failures become a FailReason, and any
 * other error is logged and rethrown.
 */
using System;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;

using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;



namespace EvveVex.SmartDeployment.Actions.Validation
{
    public class ConnectionResult : RemotePrerequisiteResult
    {
        #region Properties

        public SystemInfoInstallResult SystemInfo { get; set; }

        public string FailReason { get; set; }

        #endregion
    }

    public class ConnectionPrerequisite : RemotePrerequisite<ConnectionResult>
    {
        #region Data

        /// <summary>
        /// Filled by WmiConnection and copied to the result on success. It stays null when
        /// DontCheckWmi skips that probe.
        /// </summary>
        private SystemInfoInstallResult _systemInfo;

        #endregion

        #region Properties

        public bool DontCheckWmi { get; set; }

        public bool DontCheckSmb { get; set; }

        #endregion

        #region Implementation of IAction<ConnectionResult>

        public override ConnectionResult Execute()
        {
            ConnectionResult result = base.Execute() ?? new ConnectionResult();

            try
            {
                // WMI is tried before SMB. Because the helpers signal failure only by throwing, a
                // failed probe always ends up in the catch below.
                if (DontCheckWmi || WmiConnection())
                {
                    if (DontCheckSmb || SmbConnection())
                    {
                        result.SystemInfo = _systemInfo;
                        result.State      = ResultState.Success;
                    }
                }
            }
            catch (Exception ex)
            {
                // These expected connection errors leave the state unchanged and return the
                // message to the caller instead of propagating.
                if (ex is UnauthorizedAccessException ||
                    ex is ManagementException          ||
                    ex is COMException)
                {
                    result.FailReason = ex.Message;
                }
                else
                {
                    DeploymentLog.Write(ex);

                    throw;
                }
            }

            return result;
        }

        #endregion

        #region Implementation

        private bool WmiConnection()
        {
            GetSystemInfoInstallAction sysInfoAction =
                new GetSystemInfoInstallAction { ComputerName = ComputerName, Credential = Credential };

            try
            {
                _systemInfo = sysInfoAction.Execute();
            }
            catch (Exception ex)
            {
                // The failure is logged as a warning naming the channel and then rethrown, so
                // Execute decides whether it becomes a FailReason.
                DeploymentLog.Write(
                    string.Format(Resources.VerifyConnection, @"Windows Management Instrumentation", ex.Message),
                    LogEntryType.Warning
                    );

                throw;
            }

            return true;
        }

        private bool SmbConnection()
        {
            GetSystemInfoInstallAction sysInfoAction =
                new GetSystemInfoInstallAction { ComputerName = ComputerName, Credential = Credential };

            // System information is queried afresh here. The share probe therefore still finds the
            // system drive when DontCheckWmi skipped the first query.
            SystemInfoInstallResult sysInfo = sysInfoAction.Execute();

            System.Action connect = () =>
            {
                // The path uses the first letter of the system drive. For example, a SystemDrive
                // of "C:" gives \\host\C$\ followed by a new GUID, so each run gets its own
                // directory.
                string unc = $@"\\{ComputerName}\{sysInfo.SystemDrive[0]}$\{Guid.NewGuid()}";

                Directory.CreateDirectory(unc);
                // Writing 256 spaces to a GUID-named .tmp file and then deleting the whole
                // directory tests create, write and delete access on the share in one pass.
                File.WriteAllText($@"{Path.Combine(unc, $"{Guid.NewGuid()}.tmp")}", new string(' ', 256));
                Directory.Delete(unc, true);
            };

            // The delegate runs under the supplied Credential, so the share is accessed as that
            // account rather than the current process identity.
            ImpersonateRunInstallAction runAction = new ImpersonateRunInstallAction { Delegate = connect, Credential = Credential };

            try
            {
                runAction.Execute();
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(
                    string.Format(Resources.VerifyConnection, @"Administrative Share", ex.Message),
                    LogEntryType.Warning
                    );

                throw;
            }

            return true;
        }

        #endregion
    }
}
