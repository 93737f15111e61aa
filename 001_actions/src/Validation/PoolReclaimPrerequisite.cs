/*
 * Polls the storage agent until every disk pool owned by the selected servers has more free bytes
 * than its chunk size, then marks the result Validated. ServerName, when set, narrows the check to
 * that one host, and any error is logged and rethrown.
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
	public class PoolReclaimPrerequisite: ExecutivePrerequisite<PoolReclaimResult>
	{
		public string ServerName { get; set; }

		public override PoolReclaimResult Execute()
		{
			var result = base.Execute() ?? new PoolReclaimResult();
			try
			{
				var agent = ServiceProxy.Connect(ComputerName, Credential);
				var serverList = agent.StorageProxy.GetServers();
				if (!string.IsNullOrWhiteSpace(ServerName))
				{
					// First throws when no host matches ServerName, so an unknown name ends in the
					// catch below instead of producing an empty check.
					serverList = new EvveVex.Executive.ServerHostData[] { serverList.First(s => s.HostName.Equals(ServerName, StringComparison.OrdinalIgnoreCase)) };
				}
				var pools = agent.StorageProxy.GetDiskPools().Where(p => serverList.Any(s => s.Id.Equals(p.ServerId, StringComparison.OrdinalIgnoreCase))).ToArray();

				Func<string, EvveVex.Executive.DiskPoolPerformance> getDiskPoolPerf = (id) => agent.StorageProxy.GetPerformance(id).OfType<EvveVex.Executive.DiskPoolPerformance>().FirstOrDefault();

				// Up to 10 checks 30 seconds apart, about five minutes in all; if none passes,
				// State keeps the value it had on entry.
				for (var i=0;i<10;i++)
				{
					if (pools.All(p => {
						var perf = getDiskPoolPerf(p.Id);
						// A pool without a DiskPoolPerformance entry counts as not ready.
						return perf != null && perf.BytesAvailable > p.ChunkSize;
						})
					)
					{
						result.State = ResultState.Validated;
						break;
					}

					// Wait 30 seconds until next check
					Thread.Sleep(TimeSpan.FromSeconds(30));
				}
				
			}
			catch (Exception exc)
			{
				DeploymentLog.Write(exc);
				throw;
			}

			return result;
		}
	}
}
