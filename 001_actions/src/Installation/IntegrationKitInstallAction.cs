/*
 * Runs an installer on a remote computer through ProcessInstallAction and turns the process return
 * code into a result. The command line is the installer followed by a scripted switch, with
 * optional switches added. ValidateParameters requires an installer and replaces a non-positive
 * timeout, so it should run before Execute. A return code of 3010 counts as success and sets
 * RebootRequired. Any other nonzero code throws only while ThrowIfReturnNotNull is set, and the
 * constructor turns it on.
 */
using System;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class IntegrationKitInstallResult : RemoteActionResult
    {
        public uint ReturnCode { get; set; }
        public bool RebootRequired { get; set; }
    }

    public class IntegrationKitInstallAction : RemoteAction<IntegrationKitInstallResult>
    {
        /// <summary>
        /// Used by ValidateParameters when TimeOut is zero or negative, and then passed unchanged
        /// to ProcessInstallAction.
        /// </summary>
        private const int DefaultTimeOut = 1800000;
        /// <summary>
        /// Execute accepts this code alongside zero and reports it through RebootRequired rather
        /// than treating it as a failure.
        /// </summary>
        private const int RebootRequiredReturnCode = 3010;

        public IntegrationKitInstallAction()
        {
            // Throwing on an unexpected return code is the default, so callers must clear the flag
            // to get such codes back in ReturnCode instead.
            ThrowIfReturnNotNull = true;
        }

        public string Installer { get; set; }
        public bool InstallProvider { get; set; }
        public bool InstallMpio { get; set; }
        public bool ThrowIfReturnNotNull { get; set; }
        public int TimeOut { get; set; }

        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();
            try
            {
                if (string.IsNullOrWhiteSpace(Installer))
                {
                    throw new ActionParameterException("Parameter: Installer");
                }
                // A zero or negative value is replaced, so TimeOut = 0 becomes 1800000 before it
                // reaches the process action.
                if (TimeOut <= 0)
                {
                    TimeOut = DefaultTimeOut;
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        public override IntegrationKitInstallResult Execute()
        {
            var result = base.Execute() ?? new IntegrationKitInstallResult();

            try
            {
                // The inner action's own return-code check is switched off, so the code is judged
                // below by this action's rule, which also accepts 3010.
                var installProcessAction = new ProcessInstallAction
                {
                    ComputerName = ComputerName,
                    Credential = Credential,
                    TimeOut = TimeOut,
                    ThrowIfReturnNotNull = false,
                    CommandLine = $"{Installer} \\scripted"
                };
                // Switches are appended in a fixed order: with both flags set and Installer
                // "setup.exe", the line is "setup.exe \scripted \mpio \vss".
                if (InstallMpio)
                {
                    installProcessAction.CommandLine += " \\mpio";
                }
                if (InstallProvider)
                {
                    installProcessAction.CommandLine += " \\vss";
                }
                var processInstallResult = installProcessAction.Execute();
                // A non-success state from the inner action is wrapped in InternalActionException,
                // naming that action's type.
                if (processInstallResult.State != ResultState.Success)
                {
                    throw new InternalActionException(string.Format(Properties.Resources.InternalActionException, installProcessAction.GetType().Name));
                }
                // With return code 5 and ThrowIfReturnNotNull true this throws. With the flag
                // false, 5 is stored in ReturnCode and the result still ends in Success.
                if (processInstallResult.ReturnCode != 0u && processInstallResult.ReturnCode != RebootRequiredReturnCode && ThrowIfReturnNotNull)
                {
                    throw new ProcessExitCodeException(string.Format(Properties.Resources.InstallerExitCodeException, Installer, processInstallResult.ReturnCode));
                }
                result.ReturnCode = processInstallResult.ReturnCode;
                // Only the exact code 3010 sets RebootRequired, so a zero return code leaves it
                // false.
                if (processInstallResult.ReturnCode == RebootRequiredReturnCode)
                {
                    result.RebootRequired = true;
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            result.State = ResultState.Success;
            return result;
        }
    }
}
