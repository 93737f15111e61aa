using System.Collections.Generic;
using System.Management;

namespace EvveVex.SmartDeployment.Actions.Internal
{
    /// <summary>
    /// Represents a Failover Cluster <c>MSCluster_ResourceGroup</c> object.
    /// </summary>
    /// <remarks>
    /// https://docs.microsoft.com/en-us/previous-versions/windows/desktop/mscs/mscluster-resourcegroup
    /// </remarks>
    public class ClusterGroup : ClusterElement
    {
        /// <summary>
        /// An instance made by the parameterless constructor has no properties, so every getter and
        /// method on it throws KeyNotFoundException. It only serves Create and GetInstanceList.
        /// </summary>
        private const string ClassTag = "mscluster_resourcegroup";

        private const string StateTag = "state";
        private const string GroupTypeTag = "grouptype";
        private const string OwnerNodeTag = "ownernode";
        private const string TakeOfflineTag = "takeoffline";
        private const string BringOnlineTag = "bringonline";
        private const string MoveToNewNodeTag = "movetonewnode";

        /// <summary>
        /// Creates a new <see cref="ClusterGroup"/> instance.
        /// </summary>
        public ClusterGroup() { }
        /// <summary>
        /// Creates a new <see cref="ClusterGroup"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        public ClusterGroup(ManagementBaseObject entity) : base(entity) { }

        /// <summary>
        /// Gets the group current state.
        /// </summary>
        public long State
        {
            // The value is unboxed as uint and widened, so State is never negative. A null state
            // reads as 0.
            get { return GetProperty<uint>(StateTag); }
        }

        /// <summary>
        /// Gets the group type.
        /// </summary>
        public long GroupType
        {
            get { return GetProperty<uint>(GroupTypeTag); }
        }

        /// <summary>
        /// Gets the name of the node that owns this group.
        /// </summary>
        public string OwnerNode
        {
            get { return GetProperty<string>(OwnerNodeTag); }
        }

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class
        {
            get { return ClassTag; }
        }

        /// <summary>
        /// Take the resource group offline.
        /// </summary>
        public virtual void TakeOffline()
        {
            // Group operations wait 600, ten times the 60 that ClusterResource uses for a single
            // resource. The u suffix keeps the value a uint.
            var @params = new Dictionary<string, object>
            {
                { "TimeOut", 600u }
            };
            InvokeFunction(TakeOfflineTag, @params);
        }

        /// <summary>
        /// Bring the resource group online.
        /// </summary>
        public virtual void BringOnline()
        {
            var @params = new Dictionary<string, object>
            {
                { "TimeOut", 600u }
            };
            InvokeFunction(BringOnlineTag, @params);
        }
        /// <summary>
        /// Move the resource group to a new cluster node.
        /// </summary>
        /// <param name="nodeName">Name of the cluster node into which to move the group.</param>
        public void MoveToNewNode(string nodeName)
        {
            // nodeName is passed as given, with no check here.
            var @params = new Dictionary<string, object>
            {
                { "NodeName", nodeName },
                { "TimeOut", 600u }
            };
            // Any value the method returns is discarded.
            InvokeFunction(MoveToNewNodeTag, @params);
        }
    }
}
