using System;
using System.Collections.Generic;
using System.Management;

namespace EvveVex.SmartDeployment.Actions.Internal {
    /// <summary>
    /// Represents a WMI object that represents the Cluster.
    /// </summary>
    public class Cluster : ClusterElement {
        /// <summary>
        /// The class name.
        /// </summary>
        private new const String ClassTag = @"mscluster_cluster";

        /// <summary>
        /// Gets the cluster fully qualified domain name.
        /// </summary>
        private const String FqdnTag = @"fqdn";

        /// <summary>
        /// Gets the quorum setting.
        /// </summary>
        private const String QuorumTypeTag = @"quorumtype";

        /// <summary>
        /// Gets the quorum setting value.
        /// </summary>
        private const String QuorumTypeValueTag = @"quorumtypevalue";

        /// <summary>
        /// Enables shared volumes for the cluster.
        /// </summary>
        private const String EnableSharedVolumesTag = @"enablesharedvolumes";

        /// <summary>
        /// Adds existing cluster resources to cluster shared volume configuration.
        /// </summary>
        private const String AddResourceToClusterSharedVolumesTag = @"addresourcetoclustersharedvolumes";

        /// <summary>
        /// Configures a majority quorum with a disk witness.
        /// </summary>
        private const String SetMajorityQuorumTag = @"setmajorityquorum";

        /// <summary>
        /// Initializes an instance of the Cluster class.
        /// </summary>
        public Cluster() { }
        /// <summary>
        /// Initializes an instance of the Cluster class.
        /// </summary>
        /// <param name="entity">The WMI Object.</param>
        public Cluster(ManagementBaseObject entity) : base(entity) { }

        /// <summary>
        /// Gets the cluster fully qualified domain name.
        /// </summary>
        public virtual String Fqdn { get { return GetProperty<String>(FqdnTag); } }

        /// <summary>
        /// Gets or sets whether cluster shared volumes are enabled.
        /// </summary>
        public Boolean EnableSharedVolumes {
            get { return GetProperty<UInt32>(EnableSharedVolumesTag) == 1; }
            set { SetProperty(EnableSharedVolumesTag, value ? 1 : 0); }
        }

        /// <summary>
        /// Gets the quorum.
        /// </summary>
        public String QuorumType { get { return GetProperty<String>(QuorumTypeTag); } }

        /// <summary>
        /// Gets the quorum value.
        /// </summary>
        public Int64 QuorumTypeValue { get { return GetProperty<UInt32>(QuorumTypeValueTag); } }

        /// <summary>
        /// Gets the class name.
        /// </summary>
        public override String Class { get { return ClassTag; } }


        /// <summary>
        /// Configures a disk witness quorum.
        /// </summary>
        /// <param name="disk">The cluster disk resource name.</param>
        public virtual void SetMajorityQuorum(String disk) {
            var parameters = new Dictionary<String, Object> {
                { @"Resource", disk },
                { @"QuorumPath", null },
            };

            InvokeFunction(SetMajorityQuorumTag, parameters);
        }


        /// <summary>
        /// Adds a storage resource to the cluster shared volumes.
        /// </summary>
        /// <param name="disk">The resource name.</param>
        public virtual void AddResourceToClusterSharedVolumes(String disk) {
            var parameters = new Dictionary<String, Object> {
                { @"Resource", disk }
            };

            InvokeFunction(AddResourceToClusterSharedVolumesTag, parameters);
        }
    }
}
