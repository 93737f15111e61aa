/*
 * Holds one partition of a cluster disk: its path, volume GUID and label, fixed at construction
 * and kept in ClusterDisk.Partitions.
 */
namespace EvveVex.SmartDeployment.Actions
{
	public class ClusterDiskPartition : ClusterElement
	{
		public ClusterDiskPartition( string name, string path, string volumeGuid, string volumeLabel )
			: base( name )
		{
			this.Path = path;
			this.VolumeGuid = volumeGuid;
			this.VolumeLabel = volumeLabel;
		}

		public string Path { get; private set; }

		public string VolumeGuid { get; private set; }

		public string VolumeLabel { get; private set; }
	}
}
