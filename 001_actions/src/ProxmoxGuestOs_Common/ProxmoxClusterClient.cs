using System;
using ProxmoxVE;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common
{
	public class ProxmoxClusterClient
	{
		/// <summary>
		/// Static, so one computer name, port and client are shared by every caller in the process.
		/// </summary>
		private static string _computerName { get; set; }
		private static int _port { get; set; }
		private static ProxmoxClient _client { get; set; }

		/// <summary>
		/// Allows the caller to set the computername and port before running any tasks.
		/// </summary>
		/// <param name="ComputerName">Object containing the computername of the Proxmox cluster</param>
		/// <param name="Port">Object containing the port number to connect over to the Proxmox cluster. **Defaults to port 8006**</param>
		public static void Initialize(string ComputerName, int Port = 8006)
		{
			_computerName = ComputerName;
			_port = Port;
		}

		/// <summary>
		/// Allows the caller to get the client in order to run any PVE tasks.
		/// </summary>
		/// <returns></returns>
		public static ProxmoxClient GetClient()
		{
			// The client is built once from the values Initialize last set; calling Initialize
			// again changes nothing until ResetClient runs.
			if (_client is null)
			{
				_client = new ProxmoxClient(_computerName, _port);
			}
			return _client;
		}

		/// <summary>
		/// Resets the instance of _client, so that the next GetClient call creates a new client.
		/// </summary>
		public static void ResetClient()
		{
			_client = null;
		}
	}

}
