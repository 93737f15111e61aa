/*
 * Tests whether a vCenter login succeeds for ComputerName and Credential. A connection with a user
 * session passes and one without fails, while a connection error is logged and rethrown instead of
 * producing a Failed result. The connection is disposed right after the check.
 */
using System;

using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Vim;

namespace EvveVex.SmartDeployment.Actions.Vim
{
    public class VimConnectionResult : VimPrerequisiteResult
    {
    }


    public class VimConnectionPrerequisite : VimPrerequisite<VimConnectionResult>
    {
        public override VimConnectionResult Execute()
        {
            var result = base.Execute() ?? new VimConnectionResult();
            try
            {
                using (var c = VimProxy.Connect(ComputerName, Credential))
                {
                    if (c.UserSession != null)
                    {
                        result.State = ResultState.Passed;
                    }
                    else
                    {
                        result.State = ResultState.Failed;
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
