/*
 * Describes a disk cluster resource: type and state come from ClusterResource, and the disk name,
 * identifiers, shared-volume flag and partitions are set once here. ClusterGroup.Disks picks these
 * out of a group's resources.
 */
using System.Linq;

namespace EvveVex.SmartDeployment.Actions
{
	public class ClusterDisk : ClusterResource, IClusterDisk
	{
		public ClusterDisk( string name, ClusterResourceType type, ClusterResuorceState state
										  , string diskName, string id, string gptGuid, long signature
										  , System.Collections.Generic.IEnumerable<ClusterDiskPartition> partitions
										  , bool isSharedVolume )
			: base( name, type, state )
		{
			this.DiskName = diskName;
			this.Id = id;
			this.GptGuid = gptGuid;
			this.Signature = signature;
			this.IsSharedVolume = isSharedVolume;
			// ToArray snapshots the partition sequence, and a null sequence throws after the other
			// properties are already assigned.
			this.Partitions = partitions.ToArray();
		}

		public string DiskName { get; private set; }

		public string Id { get; private set; }

		public string GptGuid { get; private set; }

		public long Signature { get; private set; }

		public bool IsSharedVolume { get; private set; }

		public ClusterDiskPartition[] Partitions { get; private set; }
	}
}
