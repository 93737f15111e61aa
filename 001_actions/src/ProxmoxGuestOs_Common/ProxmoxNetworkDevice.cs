/*
 * Plain property holder for one network device or bridge, including its addressing and flags. It
 * has no behaviour.
 */
namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common
{
	public class ProxmoxNetworkDevice
	{
		public string Name { get; set; }
		public string BridgePorts { get; set; }
		public bool Active { get; set; }
		public bool Exists { get; set; }
		public string Gateway { get; set; }
		public string Address { get; set; }
		public string Netmask { get; set; }
		public bool VlanAware { get; set; }
	}
}
