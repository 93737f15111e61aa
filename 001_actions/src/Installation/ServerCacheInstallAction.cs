/*
 * Sets the cache size of storage servers reached through the executive service on ComputerName.
 * With ServerName blank, every server from GetServers is handled; otherwise only the one whose
 * host name matches, ignoring case. SetServerCacheSize is called only for servers whose CacheSize
 * differs from the requested one.
 */
using System;
using System.Linq;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation {

	public class ServerCacheInstallResult : ExecutiveActionResult { }

	public class ServerCacheInstallAction : ExecutiveAction<ServerCacheInstallResult> {

		public string ServerName { get; set; }

		public DataSize CacheSize { get; set; }

		public override bool ValidateParameters() {
			bool result = base.ValidateParameters();
			try {
				// A null size or a zero value fails validation with ActionParameterException.
				if(CacheSize == null || CacheSize.Value == 0) {
					throw new ActionParameterException("Parameter: CacheSize");
				}
			}
			catch(Exception e) {
				DeploymentLog.Write(e);
				throw;
			}
			return result;
		}

		public override ServerCacheInstallResult Execute() {
			ServerCacheInstallResult result = base.Execute() ?? new ServerCacheInstallResult();
			try {
				var proxy = ServiceProxy.Connect(ComputerName, Credential);

				var hosts = proxy.StorageProxy.GetServers();
				if(!String.IsNullOrWhiteSpace(ServerName)) {
					// First throws when no server has that host name, so an unknown ServerName
					// fails the action instead of changing nothing.
					hosts = new ServerHostData[] {
						hosts.First(s => s.HostName.Equals(this.ServerName, StringComparison.OrdinalIgnoreCase))
					};
				}
				foreach(var host in hosts) {
					if(host.CacheSize != this.CacheSize) {
						proxy.StorageProxy.SetServerCacheSize(host.Id, this.CacheSize);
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
