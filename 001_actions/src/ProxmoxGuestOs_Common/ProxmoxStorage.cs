/*
 * Plain property holder for one storage entry, covering its state flags, content and size figures.
 * It has no logic.
 */
namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common
{
	public class ProxmoxStorage
	{
		public string Name { get; set; }
		public bool Active { get; set; }
		public bool Enabled { get; set; }
		public bool Shared { get; set; }
		public string Content { get; set; }
		public long Total { get; set; }
		public long Available { get; set; }
		public long Used { get; set; }
	}
}
