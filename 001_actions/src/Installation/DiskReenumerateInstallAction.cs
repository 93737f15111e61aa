/*
 * Asks a remote machine to rescan its disks through a management proxy connection. Any error is
 * logged and rethrown; otherwise the result is marked Success.
 */
using System;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.Installation
{
	public class DiskReenumerateInstallResult : RemoteActionResult
	{
	}

	public class DiskReenumerateInstallAction : RemoteAction<DiskReenumerateInstallResult>
	{
		/// <summary>
		///     Executes action.
		/// </summary>
		/// <returns>Returns action result.</returns>
		public override DiskReenumerateInstallResult Execute()
		{
			// The base class may return null, in which case a fresh result is created so State can
			// be set.
			var result = base.Execute() ?? new DiskReenumerateInstallResult();
			try
			{
				var proxy = ManagementProxy.Connect(ComputerName, Credential);

				proxy.RescanDisks();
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
