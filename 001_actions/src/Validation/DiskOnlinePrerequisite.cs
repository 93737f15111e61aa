/*
 * Polls the storage service until every physical disk on the selected servers is present and
 * healthy. If ServerName is set, the server list is cut down to that one host; First throws when
 * no host matches, and the exception is logged and rethrown. The check runs up to 20 times with a
 * 15-second pause after each failure, so a run that never succeeds waits about five minutes.
 */
using System;
using System.Linq;
using System.Threading;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	public class DiskOnlinePrerequisite : ExecutivePrerequisite<DiskOnlineResult>
	{
		public string ServerName { get; set; }
		
		public override DiskOnlineResult Execute()
		{
			DiskOnlineResult result = base.Execute() ?? new DiskOnlineResult();
			try
			{
				var proxy = ServiceProxy.Connect(ComputerName, Credential);
				ServerHostData[] serverList = proxy.StorageProxy.GetServers();
				if (!string.IsNullOrWhiteSpace(ServerName))
					serverList = new[] { serverList.First(s => s.HostName.Equals(ServerName, StringComparison.OrdinalIgnoreCase)) };
				for (int i = 0; i < 20; i++)
				{
					if (proxy.StorageProxy.GetPhysicalDisks()
						.Where(d => d.GetType() == typeof(PhysicalDiskData))
						.Where(d => serverList.Any(s => s.Id.Equals(d.HostId, StringComparison.OrdinalIgnoreCase)))
						.All(d => (d.PresenceStatus == PresenceStatus.Present) && (d.DiskStatus == PhysicalDiskStatus.Healthy)))
					{
						result.State = ResultState.Success;
						break;
					}
					Thread.Sleep(TimeSpan.FromSeconds(15));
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
