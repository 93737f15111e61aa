/*
 * Plain pair of a numeric VM id and a name, with no behaviour.
 */
namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common
{
	public class ProxmoxVirtualMachine
	{
		public long VmId { get; set; }
		public string Name { get; set; }
	}

}
