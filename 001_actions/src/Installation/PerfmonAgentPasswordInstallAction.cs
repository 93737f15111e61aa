/*
 * Sets a password by running DcsPerfmonAgent.exe on a remote computer with a quoted /password
 * switch. When InstallPath is not preset, Execute finds it by running ExecutivePrerequisite with
 * empty versions and reading the InstallPath of its result. That path is then kept for later
 * calls. ValidateParameters rejects a blank password and replaces a non-positive timeout. The
 * password is escaped before it is placed inside the quoted argument.
 */
using System;
using System.Text.RegularExpressions;
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class PerfmonAgentPasswordInstallResult : RemoteActionResult
    {
    }

    public class PerfmonAgentPasswordInstallAction : RemoteAction<PerfmonAgentPasswordInstallResult>
    {
        private const int DefaultTimeOut = 1800000;
        public int TimeOut { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Internal, so only this assembly can preset it. When it is blank, Execute discovers the
        /// path and stores it here, so later Execute calls skip the lookup.
        /// </summary>
        internal string InstallPath { get; set; }

        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();
            try
            {
                if (string.IsNullOrWhiteSpace(Password))
                {
                    throw new ActionParameterException("Parameter: Password");
                }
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

        public override PerfmonAgentPasswordInstallResult Execute()
        {
            var result = base.Execute() ?? new PerfmonAgentPasswordInstallResult();

            try
            {
                if (string.IsNullOrWhiteSpace(InstallPath))
                {
                    // Empty Version and BuildNumber values are passed, and only the InstallPath of
                    // the prerequisite result is used.
                    var executiveAction = new Validation.ExecutivePrerequisite
                    {
                        ComputerName = ComputerName,
                        Credential = Credential,
                        Version = new Version(),
                        BuildNumber = new Version()
                    };
                    InstallPath = executiveAction.Execute().InstallPath;
                    // A path that is still blank after discovery leaves the agent location
                    // unknown, so the action fails with InternalActionException.
                    if (string.IsNullOrWhiteSpace(InstallPath))
                    {
                        throw new InternalActionException(string.Format(Properties.Resources.InternalActionException, executiveAction.GetType().Name));
                    }
                }

                var processAction = new ProcessInstallAction
                {
                    ComputerName = ComputerName,
                    Credential = Credential,
                    CommandLine = $"\"{InstallPath}\\DcsPerfmonAgent.exe\" /password:\"{EscapeArgument(Password)}\""
                };
                // Success is judged by the State of the inner action alone.
                if (processAction.Execute().State != ResultState.Success)
                {
                    throw new InternalActionException(string.Format(Properties.Resources.InternalActionException, processAction.GetType().Name));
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

        /// <summary>
        /// Prepares a value for use inside a double-quoted command-line argument. Each quote gets a
        /// backslash, and any run of backslashes before it is doubled. A trailing run of
        /// backslashes is also doubled so it cannot escape the closing quote. For example, a"b\
        /// becomes a\"b\\, and x\" becomes x\\\".
        /// </summary>
        private static string EscapeArgument(string value)
        {
            // Null and empty values are returned as they are.
            if (string.IsNullOrEmpty(value))
                return value;

            value = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            return Regex.Replace(value, @"(\\+)$", @"$1$1");
        }
    }
}
