using System.Management;

namespace EvveVex.SmartDeployment.Actions.Internal
{
    /* https://docs.microsoft.com/en-us/previous-versions/windows/desktop/mscs/cim-component */

    /// <summary>
    /// Represents the base class of a Failover Cluster <c>CIM_Component</c> object.
    /// </summary>
    public class ClusterElementReference : InternalEntity
    {
        /// <summary>
        /// Base of the cluster association classes. It derives from InternalEntity rather than
        /// ClusterElement because associations have no Name, so the namespace is repeated below.
        /// Listing this class uses deep enumeration, which also returns every subclass instance.
        /// </summary>
        private const string ClassTag = "cim_component";

        private const string GroupComponentTag = "groupcomponent";
        private const string PartComponentTag = "partcomponent";

        /// <summary>
        /// Creates a new <see cref="ClusterElementReference"/> instance.
        /// </summary>
        public ClusterElementReference() { }
        /// <summary>
        /// Creates a new <see cref="ClusterElementReference"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        public ClusterElementReference(ManagementBaseObject entity) : base(entity) { }

        /// <summary>
        /// Gets a reference to the group or container device in which the part is located.
        /// </summary>
        public string Group
        {
            // Reference properties come back as WMI object path strings, not objects. Reading the
            // target needs a separate lookup by that path.
            get { return GetProperty<string>(GroupComponentTag); }
        }

        /// <summary>
        /// Gets a reference to the part component.
        /// </summary>
        public string Part
        {
            get { return GetProperty<string>(PartComponentTag); }
        }

        /// <summary>
        /// Gets the WMI namespace.
        /// </summary>
        public override string Namespace
        {
            // This must stay equal to ClusterElement.__Namespace, since the cluster classes are
            // looked up in that namespace.
            get { return @"root\mscluster"; }
        }

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class
        {
            get { return ClassTag; }
        }
    }

    /* https://docs.microsoft.com/en-us/previous-versions/windows/desktop/mscs/mscluster-clustertoquorumresource */

    /// <summary>
    /// Represents the Failover Cluster <c>MSCluster_ClusterToQuorumResource</c> object.
    /// </summary>
    public class ClusterToQuorumResourceReference : ClusterElementReference
    {
        /// <summary>
        /// In this association Group holds the cluster path and Part the quorum resource path.
        /// </summary>
        private const string ClassTag = "mscluster_clustertoquorumresource";

        /// <summary>
        /// Creates a new <see cref="ClusterToQuorumResourceReference"/> instance.
        /// </summary>
        public ClusterToQuorumResourceReference() { }
        /// <summary>
        /// Creates a new <see cref="ClusterToQuorumResourceReference"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        public ClusterToQuorumResourceReference(ManagementBaseObject entity) : base(entity) { }

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class
        {
            get { return ClassTag; }
        }
    }

    /* https://docs.microsoft.com/en-us/previous-versions/windows/desktop/mscs/mscluster-resourcegrouptoresource */
    /// <summary>
    /// Represents the Failover Cluster <c>MSCluster_ResourceGroupToResource</c> object.
    /// </summary>
    public class ResourceGroupToResource : ClusterElementReference
    {
        /// <summary>
        /// In this association Group holds the resource group path and Part the resource path.
        /// </summary>
        private const string ClassTag = "mscluster_resourcegrouptoresource";

        /// <summary>
        /// Creates a new <see cref="ResourceGroupToResource"/> instance.
        /// </summary>
        public ResourceGroupToResource() { }
        /// <summary>
        /// Creates a new <see cref="ResourceGroupToResource"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        public ResourceGroupToResource(ManagementBaseObject entity) : base(entity) { }

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class
        {
            get { return ClassTag; }
        }
    }

    /* https://docs.microsoft.com/en-us/previous-versions/windows/desktop/mscs/mscluster-resourcetodisk */
    /// <summary>
    /// Represents the Failover Cluster <c>MSCluster_ResourceToDisk</c> object.
    /// </summary>
    public class ResourceToDisk : ClusterElementReference
    {
        /// <summary>
        /// In this association Group holds the resource path and Part the disk path.
        /// </summary>
        private const string ClassTag = "mscluster_resourcetodisk";

        /// <summary>
        /// Creates a new <see cref="ResourceToDisk"/> instance.
        /// </summary>
        public ResourceToDisk() { }
        /// <summary>
        /// Creates a new <see cref="ResourceToDisk"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        public ResourceToDisk(ManagementBaseObject entity) : base(entity) { }

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class
        {
            get { return ClassTag; }
        }
    }

    /* https://docs.microsoft.com/en-us/previous-versions/windows/desktop/mscs/mscluster-disktodiskpartition */
    /// <summary>
    /// Represents the Failover Cluster <c>MSCluster_DiskToDiskPartition</c> object.
    /// </summary>
    public class DiskToDiskPartition : ClusterElementReference
    {
        /// <summary>
        /// In this association Group holds the disk path and Part the partition path.
        /// </summary>
        private const string ClassTag = "mscluster_disktodiskpartition";

        /// <summary>
        /// Creates a new <see cref="DiskToDiskPartition"/> instance.
        /// </summary>
        public DiskToDiskPartition() { }
        /// <summary>
        /// Creates a new <see cref="DiskToDiskPartition"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        public DiskToDiskPartition(ManagementBaseObject entity) : base(entity) { }

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class
        {
            get { return ClassTag; }
        }
    }

    /* https://docs.microsoft.com/en-us/previous-versions/windows/desktop/mscs/mscluster-clustersharedvolumetopartition */
    /// <summary>
    /// Represents the Failover Cluster <c>MSCluster_ClusterSharedVolumeToPartition</c> object.
    /// </summary>
    public class SharedVolumeToPartition : ClusterElementReference
    {
        /// <summary>
        /// In this association Group holds the shared volume path and Part the partition path.
        /// </summary>
        private const string ClassTag = "mscluster_clustersharedvolumetopartition";

        /// <summary>
        /// Creates a new <see cref="SharedVolumeToPartition"/> instance.
        /// </summary>
        public SharedVolumeToPartition() { }
        /// <summary>
        /// Creates a new <see cref="SharedVolumeToPartition"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        public SharedVolumeToPartition(ManagementBaseObject entity) : base(entity) { }

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class
        {
            get { return ClassTag; }
        }
    }
}
