/*
 * Checks a password against the Executive installation on a remote machine by running Dcsx.exe
 * /verifyPassword there and mapping its exit code to the result. ExecutivePrerequisite runs first
 * to supply the install path. ValidateParameters rejects a null or blank Password before Execute.
 */
using System;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    using Properties;

    public class ExecutivePasswordResult : RemotePrerequisiteResult
    {
    }

    public class ExecutivePasswordPrerequisite : RemotePrerequisite<ExecutivePasswordResult>
    {
        public string Password { get; set; }

        public override bool ValidateParameters()
        {
            var res = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(Password))
                {
                    throw new ActionParameterException("Parameter: Password");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return res;
        }

        public override ExecutivePasswordResult Execute()
        {

            var res = base.Execute() ?? new ExecutivePasswordResult();

            try
            {
                // Version and BuildNumber are set to empty Version objects; this call is used here
                // only for its State and InstallPath.
                var executivePrerequ = new ExecutivePrerequisite()
                {
                        ComputerName = this.ComputerName,
                        Credential = this.Credential,
                        Version = new Version(),
                        BuildNumber = new Version()
                };

                var result = executivePrerequ.Execute();
                // Without an Ok result and an install path the command line cannot be built, so
                // this is raised as an internal failure naming the helper class.
                if (result.State != ResultState.Ok || string.IsNullOrWhiteSpace(result.InstallPath))
                {
                    throw new InternalActionException(string.Format(Resources.InternalActionException, executivePrerequ.GetType().Name));
                }

                // Quotes in the password are encoded before it is placed inside the double-quoted
                // argument.
                var pass = ProcessInstallAction.EncodeQuotes(Password);
                var passArg = string.Format("\"{0}\\Dcsx.exe\" /verifyPassword:\"{1}\"", result.InstallPath, pass);


                // Setting ThrowIfReturnNotNull to false makes the action return non-zero exit
                // codes instead of throwing, so they can be mapped below.
                var act = new ProcessInstallAction
                {
                    ComputerName = this.ComputerName,
                    Credential = this.Credential,
                    CommandLine = passArg,
                    ThrowIfReturnNotNull = false
                };

                var actionRes = act.Execute();

                // Exit code 0 is Ok. -72, compared as its uint form 4294967224, is Error. Any
                // other code throws ProcessExitCodeException carrying that code.
                if (actionRes.ReturnCode == 0)
                {
                    res.State = ResultState.Ok;
                }
                else if (actionRes.ReturnCode == unchecked((uint)-72))
                {
                    res.State = ResultState.Error;
                }
                else
                {
                    throw new ProcessExitCodeException(string.Format(Resources.ProcessExitCodeException, actionRes.ReturnCode));
                }

            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return res;
        }
    }
}
