/*
 * Connects to the storage service on ComputerName with the action's credentials and asks it to
 * preserve its configuration. Any error is logged and rethrown, so the result is marked Successful
 * only when PreserveConfiguration returns.
 */
using System;
using System.Net.Sockets;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;

namespace EvveVex.SmartDeployment.Actions.Update
{
	public class BackupInstallAction : ExecutiveAction<ExecutiveActionResult>
	{
		public override ExecutiveActionResult Execute()
		{
			ExecutiveActionResult result = base.Execute() ?? new ExecutiveActionResult();
			try
			{
				var proxy = ServiceProxy.Connect(
						ComputerName,
						Credential).
					StorageProxy;
                proxy.PreserveConfiguration();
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
