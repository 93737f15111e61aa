/*
 * Result of a Proxmox virtual machine creation, adding a UPId string.
 */
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs
{
	public class CreateProxmoxVirtualMachineResult : ManagementActionResult
	{
		public string UPId { get; set; }
	}
}
