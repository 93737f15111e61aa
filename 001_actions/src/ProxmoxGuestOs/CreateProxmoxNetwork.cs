/*
 * Creates a network interface on a Proxmox node through the shared cluster client and reports
 * success only when the API call succeeds. ValidateParameters runs first and rejects a blank
 * Iface, Type or BridgePorts, logging the ActionParameterException before rethrowing it. Execute
 * then sends one create request for the node named by ComputerName, blocks until it completes, and
 * turns an unsuccessful response into an exception carrying the interface name and reason phrase.
 */
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common;
using System;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs
{

	public class CreateProxmoxNetworkResult : ManagementActionResult
	{
	}

	/// <summary>
	///     Action that configures Network in Proxmox.
	/// </summary>
	public class CreateProxmoxNetwork : ManagementAction<CreateProxmoxNetworkResult>
	{
		/// <summary>
		///     Gets or sets the Network name
		/// </summary>
		public string Iface { get; set; }

		/// <summary>
		///     Gets or sets the Network type
		/// </summary>
		public string Type { get; set; }

		/// <summary>
		///      Gets or sets the Autostart value
		/// </summary>
		public bool AutoStart { get; set; }

		/// <summary>
		///      Gets or sets the Bridge port name
		/// </summary>
		public string BridgePorts { get; set; }

		public override bool ValidateParameters()
		{
			var res = base.ValidateParameters();
			try
			{
				// AutoStart needs no check since a bool always has a value; the string checks run
				// in order, so only the first blank one is reported.
				if (string.IsNullOrWhiteSpace(Iface))
				{
					throw new ActionParameterException("Parameter: Iface");
				}
				if (string.IsNullOrWhiteSpace(Type))
				{
					throw new ActionParameterException("Parameter: Type");
				}
				if (string.IsNullOrWhiteSpace(BridgePorts))
				{
					throw new ActionParameterException("Parameter: BridgePorts");
				}

			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}
			return res;
		}

		public override CreateProxmoxNetworkResult Execute()
		{
			var result = base.Execute() ?? new CreateProxmoxNetworkResult();

			try
			{
				var ProxmoxClient = ProxmoxClusterClient.GetClient();
				var proxmoxTask = ProxmoxClient.Network.CreateNetwork(ComputerName, Iface, Type, autostart: AutoStart, bridgePorts: BridgePorts);
				// Wait blocks the calling thread, so the action finishes synchronously although
				// the client returns a task.
				proxmoxTask.Wait();
				if (proxmoxTask.Result.IsSuccess == false)
				{
					throw new Exception(string.Format($"Proxmox create network - {Iface}: {proxmoxTask.Result.ReasonPhrase}"));
				}
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				// Errors whose message contains "HRESULT" are wrapped in the network-creation
				// resource message, with the original kept as inner exception; all others
				// propagate unchanged.
				if (ex.Message.Contains("HRESULT"))
				{
					throw new Exception(Resources.NetworkCreationFailed, ex);
				}
				throw;
			}
			// Reached only when nothing was thrown, so Success means the API reported IsSuccess.
			result.State = ResultState.Success;
			return result;
		}
	}
}
