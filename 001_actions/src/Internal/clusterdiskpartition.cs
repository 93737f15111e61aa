using System.Management;

namespace EvveVex.SmartDeployment.Actions.Internal
{
    /// <summary>
    /// Represents a Failover Cluster <c>MSCluster_DiskPartition</c> object.
    /// </summary>
    /// <remarks>
    /// https://docs.microsoft.com/en-us/previous-versions/windows/desktop/mscs/mscluster-diskpartition
    /// </remarks>
    public class ClusterDiskPartition : ClusterElement
    {
        /// <summary>
        /// The parameterless constructor lets Create and GetInstanceList read Class and Namespace.
        /// The other constructor wraps a fetched object.
        /// </summary>
        private const string ClassTag = "mscluster_diskpartition";

        /// <summary>
        /// These getters throw KeyNotFoundException if the instance lacks the property, and return
        /// null when the value is null.
        /// </summary>
        private const string PathTag = "path";
        private const string VolumeGuidTag = "volumeguid";
        private const string VolumeLabelTag = "volumelabel";

        /// <summary>
        /// Creates a new <see cref="ClusterDiskPartition"/> instance.
        /// </summary>
        public ClusterDiskPartition() { }
        /// <summary>
        /// Creates a new <see cref="ClusterDiskPartition"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        public ClusterDiskPartition(ManagementBaseObject entity) : base(entity) { }

        /// <summary>
        /// Gets the partition path.
        /// </summary>
        public string PartitionPath
        {
            get { return GetProperty<string>(PathTag); }
        }

        /// <summary>
        /// Gets the partition GUID value.
        /// </summary>
        public string VolumeGuid
        {
            get { return GetProperty<string>(VolumeGuidTag); }
        }

        /// <summary>
        /// Gets the volume label.
        /// </summary>
        public string VolumeLabel
        {
            get { return GetProperty<string>(VolumeLabelTag); }
        }

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class
        {
            get { return ClassTag; }
        }
    }
}
