/*
 * One partition of a disk drive, with its own index, the index of its owning disk, and its logical
 * disks held as a read-only copy of the given sequence.
 */
using System.Linq;

namespace EvveVex.SmartDeployment.Actions
{
	public class DiskPartition : LogicalDevice
	{
		public DiskPartition( string deviceId, string name, string description, string pnpDeviceId,
						  long index, long diskIndex,
						  System.Collections.Generic.IEnumerable<LogicalDisk> logicalDisks )
			: base( deviceId, name, description, pnpDeviceId )
		{
			this.Index = index;
			this.DiskIndex = diskIndex;
			this.LogicalDisks = logicalDisks.ToList().AsReadOnly();
		}

		public long Index { get; private set; }
		
		public long DiskIndex { get; private set; }
		
		public System.Collections.Generic.IList<LogicalDisk> LogicalDisks{ get; private set; }
	}
}
