using System.Management;

namespace EvveVex.SmartDeployment.Actions.Internal
{
    /// <summary>
    /// Represents a Failover Cluster <c>MSCluster_ClusterSharedVolume</c> object.
    /// </summary>
    /// <remarks>
    /// https://docs.microsoft.com/en-us/previous-versions/windows/desktop/mscs/mscluster-clustersharedvolume
    /// </remarks>
    public class ClusterSharedVolume : ClusterElement
    {
        private const string ClassTag = "mscluster_clustersharedvolume";

        /// <summary>
        /// FaultState is an unsigned code widened to long, so it is never negative.
        /// </summary>
        private const string VolumeNameTag = "volumename";
        private const string FaultStateTag = "faultstate";

        /// <summary>
        /// Creates a new <see cref="ClusterSharedVolume"/> instance.
        /// </summary>
        public ClusterSharedVolume() { }
        /// <summary>
        /// Creates a new <see cref="ClusterSharedVolume"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        public ClusterSharedVolume(ManagementBaseObject entity) : base(entity) { }

        /// <summary>
        /// Gets the volume name.
        /// </summary>
        public string VolumeName
        {
            get { return GetProperty<string>(VolumeNameTag); }
        }

        /// <summary>
        /// Gets the fault state.
        /// </summary>
        public long FaultState
        {
            // A null fault state reads as 0.
            get { return GetProperty<uint>(FaultStateTag); }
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
