/*
 * Sets ShutdownDirty to 1 on a ManagementProxy connected to ComputerName with Credential. Any
 * exception from connecting or from the assignment is logged and rethrown, so Completed is
 * returned only when the assignment succeeded.
 */
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// Executive dirty shutdown result.
    /// </summary>
    public class ExecutiveShutdownDirtyInstallResult : RemoteActionResult
    {
    }

    /// <summary>
    /// Task for executive dirty shutdown.
    /// </summary>
    public class ExecutiveShutdownDirtyInstallAction : RemoteAction<ExecutiveShutdownDirtyInstallResult>
    {
        /// <summary>
        /// Executes instance.
        /// </summary>
        public override ExecutiveShutdownDirtyInstallResult Execute()
        {
            var result = base.Execute() ?? new ExecutiveShutdownDirtyInstallResult();
            try
            {
                // The property assignment is the only remote step, and nothing reads the value
                // back.
                Common.Management.ManagementProxy.Connect(ComputerName, Credential).ShutdownDirty = 1;
                result.State = ResultState.Completed;
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            result.State = ResultState.Completed;
            return result;
        }
    }
}
