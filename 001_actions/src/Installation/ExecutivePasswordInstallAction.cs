/*
 * Sets the Executive password on a remote computer by running SetDcsAdminPassword.exe from the
 * Executive install folder. Execute first runs ExecutivePrerequisite to learn the install path. It
 * then builds the tool's command line with the quote-encoded password and runs it through a
 * ProcessInstallAction with TimeOut. TimeOut receives its default only in ValidateParameters, so
 * if validation is skipped, Execute passes on whatever value is set. Exit-code errors are rethrown
 * with the password masked, and every failure is logged and rethrown.
 */
using System;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using Microsoft.Win32;
using EvveVex.SmartDeployment.Actions.Validation;
using System.Security.Principal;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// Executive password installation result.
    /// </summary>
    public class ExecutivePasswordInstallResult : RemoteActionResult
    {
    }

    /// <summary>
    /// Task for executive password installation.
    /// </summary>
    public class ExecutivePasswordInstallAction : RemoteAction<ExecutivePasswordInstallResult>
    {
        #region Fields

        /// <summary>
        /// Value that ValidateParameters puts into TimeOut when TimeOut is zero or negative.
        /// </summary>
        const int DefaultTimeOut = 1800000;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the time to execution timeout.
        /// </summary>
        public int TimeOut { get; set; }

        /// <summary>
        /// Gets or sets the Executive password.
        /// </summary>
        public string Password { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Validates the current instance.
        /// </summary>
        public override bool ValidateParameters()
        {
            var valid = base.ValidateParameters();
            try
            {
                if (string.IsNullOrWhiteSpace(Password))
                {
                    throw new Common.ActionParameterException("Parameter: Password");
                }
                // A zero or negative TimeOut is replaced rather than rejected, so 0 and -5 both
                // become DefaultTimeOut.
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
            return valid;
        }

        /// <summary>
        /// Executes the current instance.
        /// </summary>
        public override ExecutivePasswordInstallResult Execute()
        {
            ExecutivePasswordInstallResult result = base.Execute() ?? new ExecutivePasswordInstallResult();

            try
            {
                // Only State and InstallPath of the prerequisite result are read here, and Version
                // and BuildNumber get empty Version objects.
                var get = new Validation.ExecutivePrerequisite()
                {
                    // Target
                    ComputerName = ComputerName,
                    Credential = Credential,

                    // Dummy value
                    Version = new Version(),
                    BuildNumber = new Version()
                };

                var r = get.Execute() as Validation.ExecutiveResult;
                // A missing InstallPath counts as a failed check, because the tool path below is
                // built from it.
                if (r.State != ResultState.Completed || string.IsNullOrWhiteSpace(r.InstallPath))
                {
                    throw new InternalActionException(string.Format(Properties.Resources.InternalActionException, get.GetType().Name));
                }

                // The password goes through EncodeQuotes twice. This encoded form, not the raw
                // password, is embedded in the command line and later masked.
                string password = ProcessInstallAction.EncodeQuotes(ProcessInstallAction.EncodeQuotes(Password));
                // The resulting command is "<InstallPath>\SetDcsAdminPassword.exe" /p:"<encoded
                // password>" /n, with the path and password each wrapped in double quotes.
                ProcessInstallAction setPassword = new ProcessInstallAction()
                {
                    ComputerName = ComputerName,
                    Credential = Credential,

                    TimeOut = TimeOut,
                    CommandLine = "\"" + r.InstallPath + "\\SetDcsAdminPassword.exe\" /p:\"" + password + "\" /n"
                };

                ActionResult setPasswordResult;
                try
                {
                    setPasswordResult = setPassword.Execute();
                }
                catch (ProcessExitCodeException ex)
                {
                    // Every occurrence of the encoded password in the message becomes eight
                    // asterisks whatever its length, before the exception reaches the outer catch
                    // and the log. Only the masked message is carried into the new exception.
                    throw new ProcessExitCodeException(ex.Message.Replace(password, new string('*', 8)));
                }

                // A non-Completed state without an exception is reported with a message pointing
                // at password complexity.
                if (setPasswordResult.State != ResultState.Completed)
                {
                    throw new Common.DeploymentException("Error encountered while attempting to set the Executive password. Ensure that the password meets all complexity requirements.");
                }

            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            result.State = ResultState.Completed;
            return result;
        }
        #endregion
    }
}
