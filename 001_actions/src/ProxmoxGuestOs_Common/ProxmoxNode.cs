/*
 * Pairs a node name with its status value; it has no behaviour.
 */
namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common
{
	public class ProxmoxNode
	{
		public string Name { get; set; }
		public ProxmoxNodeStatus Status { get; set; }
	}
}
