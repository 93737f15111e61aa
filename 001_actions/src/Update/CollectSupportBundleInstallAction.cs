/*
 * Asks the storage service on ComputerName, reached with the action's credentials, to collect a
 * full support bundle. Failure is only seen through exceptions, which are logged and rethrown;
 * otherwise the result is marked Successful.
 */
using System;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;

namespace EvveVex.SmartDeployment.Actions.Update
{
    public class CollectSupportBundleInstallAction : ExecutiveAction<ExecutiveActionResult>
    {
        public override ExecutiveActionResult Execute()
        {
            ExecutiveActionResult result = base.Execute() ?? new ExecutiveActionResult();
            try
            {
                ServiceProxy.Connect(
                        this.ComputerName,
                        this.Credential).
                    StorageProxy.CollectSupportBundle(SupportBundleType.FullBundle);
            }
            catch (Exception ex)
            {
                Common.Logging.DeploymentLog.Write(ex);
                throw;
            }
            result.State = ResultState.Successful;
            return result;
        }
    }
}
