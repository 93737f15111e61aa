using EvveVex.Executive;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Linq;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs
{
	public class ProxmoxPreferredServerResult : ExecutiveActionResult
	{
	}

	/// <summary>
	/// Action that sets up a client to prefer a given server.
	/// </summary>
	/// <remarks>
	/// Used by Proxmox post-deployment operations.
	/// </remarks>
	public class ProxmoxPreferredServer : ExecutiveAction<ProxmoxPreferredServerResult>
	{
		/// <summary>
		/// Gets or sets the server identification to be preferred by the client.
		/// </summary>
		public string ServerId { get; set; }

		/// <summary>
		///    Gets or sets the name of the client to prefer this server.
		/// </summary>
		public string ClientName { get; set; }

		public override bool ValidateParameters()
		{
			var res = base.ValidateParameters();

			try
			{
				if (string.IsNullOrWhiteSpace(ClientName))
				{
					throw new ActionParameterException("Parameter: ClientName");
				}

				if (string.IsNullOrWhiteSpace(ServerId))
				{
					throw new ActionParameterException("Parameter: ServerId");
				}
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}
			return res;
		}

		/// <summary>
		/// Looks up the client by exact, case-sensitive host name match. First throws when no
		/// client matches, and that exception is logged and rethrown.
		/// </summary>
		public override ProxmoxPreferredServerResult Execute()
		{
			var result = base.Execute() ?? new ProxmoxPreferredServerResult();

			try
			{
				var iServiceAgent = ServiceProxy.Connect(ComputerName, Credential);
				var storageProxy = iServiceAgent.StorageProxy;
				var clients = iServiceAgent.StorageProxy.GetClients();
				var client = clients.First(c => c.HostName.Equals(ClientName));
				// Keeps the client's id, host name, description and type. Path policy is set to
				// None, and ServerId is passed as the only server.
				storageProxy.SetClientProperties(client.Id, client.HostName, client.Description, client.Type, PathPolicy.None, new string[] { ServerId });
				result.State = ResultState.Success;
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
