/*
 * Takes storage servers offline through the executive service on ComputerName. A blank ServerName
 * selects every server from GetServers; otherwise First picks the one whose host name matches
 * ignoring case, and throws if none does. Only servers not already OFFLINE get SetServerOffline,
 * and any failure is logged and rethrown.
 */
using System;
using System.Linq;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation {

	public class ServerStopInstallResult : ExecutiveActionResult { }

	public class ServerStopInstallAction : ExecutiveAction<ServerStopInstallResult> {

		public string ServerName { get; set; }

		public override ServerStopInstallResult Execute() {
			ServerStopInstallResult result = base.Execute() ?? new ServerStopInstallResult();
			try {
				var proxy = ServiceProxy.Connect(ComputerName, Credential);

				var hosts = proxy.StorageProxy.GetServers();
				if(!String.IsNullOrWhiteSpace(ServerName)) {
					hosts = new ServerHostData[] {
						hosts.First(s => s.HostName.Equals(this.ServerName, StringComparison.OrdinalIgnoreCase))
					};
				}
				foreach(var host in hosts) {
					if(host.State != ServerState.OFFLINE) {
						proxy.StorageProxy.SetServerOffline(host.Id);
					}
				}
			}
			catch(Exception e) {
				DeploymentLog.Write(e);
				throw;
			}

			result.State = ResultState.Completed;
			return result;
		}
	}
}
