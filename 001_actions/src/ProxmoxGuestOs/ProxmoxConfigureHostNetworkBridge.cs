/*
 * Sets a bridge on a Proxmox VE host to one address, prefix length and comment through the shared
 * cluster client, blocking until the update answers; a failed answer becomes a logged, rethrown
 * exception.
 */
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common;
using ProxmoxVE;
using System;
using System.Net;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs
{
	public class ProxmoxConfigureHostNetworkBridgeResult : RemotePrerequisiteResult
	{
	}

	/// <summary>
	///     Action that updates the address and comments of a network bridge on the specified Proxmox VE host.
	/// </summary>
	public class ProxmoxConfigureHostNetworkBridge : RemotePrerequisite<ProxmoxConfigureHostNetworkBridgeResult>
	{
		public string NetworkBridge { get; set; }
		public IPAddress IpAddress { get; set; }
		public byte Cidr { get; set; }
		public string Comments { get; set; }

		public override ProxmoxConfigureHostNetworkBridgeResult Execute()
		{
			// Falls back to a fresh result when the base prerequisite returns null.
			var result = base.Execute() ?? new ProxmoxConfigureHostNetworkBridgeResult();

			try
			{
				var networkInterface = ProxmoxClusterClient.GetClient().Network;
				var taskResultNet = networkInterface.UpdateNetwork(
					ComputerName,
					NetworkBridge,
					"bridge",
					cidr: $"{IpAddress}/{Cidr}",
					comments: Comments);
				// Blocks until the call finishes so Result can be read synchronously.
				taskResultNet.Wait();
				if (taskResultNet.Result.IsSuccess == false)
				{
					throw new Exception($"Proxmox Update network - {NetworkBridge} failed on {ComputerName}: {taskResultNet.Result.ReasonPhrase}");
				}
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}
			// Reached only when the update reported success.
			result.State = ResultState.Success;
			return result;
		}
	}
}
