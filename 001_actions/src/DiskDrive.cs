/*
 * Describes a local disk drive: device fields come from LogicalDevice, plus an index, serial
 * number, signature and partitions. Partitions is a read-only copy of the given sequence, so
 * callers cannot add or remove entries. Host matches drives by Index.
 */
using System.Linq;

namespace EvveVex.SmartDeployment.Actions
{
	public class DiskDrive : LogicalDevice
	{
		public DiskDrive( string deviceId, string name, string description, string pnpDeviceId,
						  long index, string serialNumber, long signature,
						  System.Collections.Generic.IEnumerable<DiskPartition> partitions)
			: base( deviceId, name, description, pnpDeviceId )
		{
			this.Index = index;
			this.SerialNumber = serialNumber;
			this.Signature = signature;
			this.Partitions = partitions.ToList().AsReadOnly();
		}

		public long Index { get; private set; }

		public string SerialNumber { get; private set; }
		
		public long Signature { get; private set; }

		public System.Collections.Generic.IList<DiskPartition> Partitions { get; private set; }
	}
}
