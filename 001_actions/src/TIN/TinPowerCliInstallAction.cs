using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Actions.Properties;

namespace EvveVex.SmartDeployment.Actions.TIN
{
    public class TinPowerCliInstallResult : RemoteActionResult
    {
        public uint ReturnCode { get; set; }

        public bool RebootRequired { get; set; }
    }

    /// <summary>
    /// Starts the PowerCLI installer as a process on this machine and accepts exit code 0 or 3010
    /// as success.
    /// </summary>
    public class TinPowerCliInstallAction : RemoteAction<TinPowerCliInstallResult>
    {
        /// <summary>
        /// 1,800,000 ms = 30 * 60 * 1000; used when TimeOut is zero or negative.
        /// </summary>
        protected const int DefaultTimeOut = 1800000; //30min

        /// <summary>
        /// Windows Installer code for success with a reboot still pending.
        /// </summary>
        protected const int RebootRequiredReturnCode = 3010;

        /// <summary>
        /// Gets or sets the installer file path.
        /// </summary>
        public string Installer { get; set; }

        /// <summary>
        /// Gets or sets the maximum time in milliseconds to wait for the installation to finish. 
        /// </summary>
        /// <remarks>Defaults to 30 minutes.</remarks>
        public int TimeOut { get; set; }

        public override bool ValidateParameters()
        {
            bool shouldContinue = base.ValidateParameters();

            try
            {
                // A null or empty path fails here too, since File.Exists returns false for it.
                if (!File.Exists(Installer))
                {
                    throw new ActionParameterException("Parameter: Installer");
                }

                if (TimeOut <= 0)
                {
                    TimeOut = DefaultTimeOut; //30min
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                // Logged, then rethrown so callers still get the original exception.
                throw;
            }

            return shouldContinue;
        }

        public override TinPowerCliInstallResult Execute()
        {
            // Falls back to a new result if the base returns null, so the fields below can always
            // be set.
            TinPowerCliInstallResult result = base.Execute() ?? new TinPowerCliInstallResult();

            // Installer arguments:
            // /S - Silent installation (do not show user interface)
            // /V - Arguments to pass to installer engine (one string)
            // INSTALLLEVEL - Setup type: 1 - Typical (default), 2 - Custom (all components), 3 - Minimal (only Power CLI)
            // REBOOT - Specifies if a reboot will be suppressed if displayed or how the reboot will be handled if required. Valid values are as follows:
            // - ReallySuppress - prevents the installer from displaying the reboot request and requires the system to be rebooted manually   
            // - Force - forces the installer to display the reboot request message box
            // - Always - installer will always reboot the system
            // - PromptRestart - the reboot request message box will inform the user that a reboot is required to complete the installation. The user will have an option to reboot the system immediately or delay the reboot until later.              // /qn - Quiet-mode with no user interface
            const string arguments = "/S /V\"INSTALLLEVEL=1 REBOOT=ReallySuppress /qn\"";

            using (Process process = Process.Start(Installer, arguments))
            {
                // A null process leaves exited null, so it takes the same
                // kill-and-TimeoutException path as a timeout.
                bool? exited = process?.WaitForExit(TimeOut);
                if (exited != true)
                {
                    try
                    {
                        // A failed kill is only logged so the TimeoutException is still thrown.
                        process?.Kill();
                    }
                    catch (Exception ex)
                    {
                        DeploymentLog.Write(ex);
                    }

                    throw new TimeoutException();
                }

                if (process.ExitCode != 0 && process.ExitCode != RebootRequiredReturnCode)
                {
                    throw new ProcessExitCodeException(String.Format(Resources.InstallerExitCodeException, Installer,
                        process.ExitCode));
                }

                // Only 0 or 3010 reach here, so the cast to uint never wraps.
                result.ReturnCode = (uint) process.ExitCode;

                if (process.ExitCode == RebootRequiredReturnCode)
                {
                    result.RebootRequired = true;
                }
            }

            // Updated Result State
            result.State = ResultState.Success;

            return result;
        }
    }
}
