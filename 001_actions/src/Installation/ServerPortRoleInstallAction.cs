/*
 * Sets the role of one server SCSI port, found by PhysicalName through the base GetPort, via the
 * storage proxy on ComputerName. Only when the current role differs are the properties written
 * back and the base WaitReinitialization awaited. Rerunning with the same role makes no call.
 */
using System;
using EvveVex.Executive;
using EvveVex.Executive.Scsi;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation {
	public class ServerPortRoleInstallResult : ServerPortInstallResult { }

	public class ServerPortRoleInstallAction : ServerPortInstallAction<ServerPortRoleInstallResult> {

		public PortRole PortRole { get; set; }

		public override ServerPortRoleInstallResult Execute() {
			ServerPortRoleInstallResult result = base.Execute() ?? new ServerPortRoleInstallResult();
			try {
				var proxy = ServiceProxy.Connect(ComputerName, Credential);

				ServerScsiPortData portData = GetPort(proxy, PhysicalName);
				if(portData.ServerPortProperties.Role != this.PortRole) {
					portData.ServerPortProperties.Role = this.PortRole;
					proxy.StorageProxy.SetServerPortProperties(portData.Id, portData.ServerPortProperties);
					WaitReinitialization(proxy, PhysicalName);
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
