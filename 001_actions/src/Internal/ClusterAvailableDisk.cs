using System;
using System.Collections.Generic;
using System.Management;

namespace EvveVex.SmartDeployment.Actions.Internal {
    /// <summary>
    /// Represents a WMI object that represents a disk available to the cluster.
    /// </summary>
    public class ClusterAvailableDisk : ClusterDisk {
        /// <summary>
        /// The class name.
        /// </summary>
        private new const String ClassTag = @"mscluster_availabledisk";

        /// <summary>
        /// Gets the resource name.
        /// </summary>
        public const String ResourceNameTag = @"resourcename";

        /// <summary>
        /// Gets the connected nodes.
        /// </summary>
        public const String ConnectedNodesTag = @"connectednodes";

        /// <summary>
        /// Adds the disk to the cluster.
        /// </summary>
        private const String AddToClusterTag = @"addtocluster";

        public const String CreateStorageResourceTag = @"createstorageresource";

        /// <summary>
        /// Initializes an instance of the ClusterAvailableDisk class.
        /// </summary>
        public ClusterAvailableDisk() { }
        /// <summary>
        /// Initializes an instance of the ClusterAvailableDisk class.
        /// </summary>
        /// <param name="entity">The WMI Object.</param>
        public ClusterAvailableDisk(ManagementBaseObject entity) : base(entity) { }

        public override String Class { get { return ClassTag; } }


        /// <summary>
        /// Adds the disk to the cluster.
        /// </summary>
        public virtual void AddToCluster() {
            var parameters = new Dictionary<String, Object>();
            InvokeFunction(AddToClusterTag, parameters);
        }
    }
}
