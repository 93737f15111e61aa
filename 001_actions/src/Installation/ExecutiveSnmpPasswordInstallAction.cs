/*
 * Sets an SNMP password on a remote machine by finding the installed executive product and running
 * its DcsSNMP.exe with a /password switch. ValidateParameters requires DcsPassword and sets a
 * 30-minute TimeOut when none is positive. Execute runs ExecutivePrerequisite to get the install
 * path, then hands the built command line to ProcessInstallAction. Any failure is logged and
 * rethrown.
 */
using System;
using System.ServiceProcess;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// Result type for the <see cref="ExecutiveSnmpPasswordInstallAction"/> action.
    /// </summary>
    public class ExecutiveSnmpPasswordInstallResult : RemoteActionResult
    {
    }

    /// <summary>
    /// Generic executive installation snmp password action.
    /// </summary>
    public class ExecutiveSnmpPasswordInstallAction : RemoteAction<ExecutiveSnmpPasswordInstallResult>
    {
        /// <summary>
        /// 1,800,000 ms = 1,800 s = 30 minutes.
        /// </summary>
        const int DefaultTimeOut = 1800000;

        /// <summary>
        /// Timeout (in milliseconds), default value if 30 minutes.
        /// </summary>
        public int TimeOut { get; set; }

        /// <summary>
        /// Gets or sets Dcs password.
        /// </summary>
        public string DcsPassword { get; set; }

        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(DcsPassword)) throw new ActionParameterException("Parameter: DcsPassword");

                // Zero or a negative value counts as unset, so for example -5 becomes 1800000.
                if (TimeOut <= 0) TimeOut = DefaultTimeOut;
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            return result;
        }

        public override ExecutiveSnmpPasswordInstallResult Execute()
        {
            var result = base.Execute() ?? new ExecutiveSnmpPasswordInstallResult();

            try
            {
                var executiveValidation = new Validation.ExecutivePrerequisite
                {
                    ComputerName = ComputerName,
                    Credential = Credential,
                    Version = new Version(),
                    BuildNumber = new Version()
                };
                var validation = executiveValidation.Execute();

                // Both a non-success state and a blank InstallPath abort, because the path is
                // needed to locate the executable.
                if (validation.State != ResultState.Success || string.IsNullOrWhiteSpace(validation.InstallPath))
                {
                    throw new InternalActionException(string.Format(Resources.InternalActionException, executiveValidation.GetType().Name));
                }

                // Double quotes inside the password are backslash-escaped so it stays within its
                // quoted argument, for example ab"c becomes ab\"c.
                var escapedPassword = (DcsPassword ?? string.Empty).Replace("\"", "\\\"");

                // Builds, for example, "C:\App\DcsSNMP.exe" /password:"secret"; the executable
                // path is quoted so an install path with spaces still forms one argument.
                var processInstall = new ProcessInstallAction
                {
                    ComputerName = ComputerName,
                    Credential = Credential,                   
                    CommandLine = $"\"{validation.InstallPath}\\DcsSNMP.exe\" /password:\"{escapedPassword}\"",
                };

                // A non-success state from the process run becomes an InternalActionException
                // naming ProcessInstallAction.
                if (processInstall.Execute().State != ResultState.Success)
                {
                    throw new InternalActionException(string.Format(Resources.InternalActionException, processInstall.GetType().Name));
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
