using System.Management;

namespace EvveVex.SmartDeployment.Actions.Internal
{
    /// <summary>
    /// Represents a Failover Cluster <c>MSCluster_Node</c> object.
    /// </summary>
    /// <remarks>
    /// https://docs.microsoft.com/en-us/previous-versions/windows/desktop/mscs/mscluster-node
    /// </remarks>
    public class ClusterNode : ClusterElement
    {
        /// <summary>
        /// This class adds no properties. Name comes from ClusterElement, and the root\mscluster
        /// namespace is inherited.
        /// </summary>
        private const string ClassTag = "mscluster_node";

        /// <summary>
        /// Creates a new <see cref="ClusterNode"/> instance.
        /// </summary>
        public ClusterNode() { }
        /// <summary>
        /// Creates a new <see cref="ClusterNode"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        public ClusterNode(ManagementBaseObject entity) : base(entity) { }

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class
        {
            get { return ClassTag; }
        }
    }
}
