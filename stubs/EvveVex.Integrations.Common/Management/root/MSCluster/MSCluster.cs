// Stand-in for the typed WMI classes of root.MSCluster (failover clusters) of EvveVex.Integrations.Common (maker's shared library).
using System.Management;

namespace EvveVex.Integrations.Common.Management.root.MSCluster
{
    /// <summary>
    /// A failover cluster (WMI class MSCluster_Cluster).
    /// </summary>
    public class MSCluster_Cluster : WmiObject
    {
        /// <summary>Wraps an MSCluster_Cluster object.</summary>
        public MSCluster_Cluster(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Cluster name.</summary>
        public string Name
        {
            get { return Get<string>("Name"); }
        }

        /// <summary>Fully qualified domain name of the cluster.</summary>
        public string Fqdn
        {
            get { return Get<string>("Fqdn"); }
        }
    }

    /// <summary>
    /// A cluster node (WMI class MSCluster_Node).
    /// </summary>
    public class MSCluster_Node : WmiObject
    {
        /// <summary>Wraps an MSCluster_Node object.</summary>
        public MSCluster_Node(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Node name.</summary>
        public string Name
        {
            get { return Get<string>("Name"); }
        }

        /// <summary>Node state (0 up, 1 down, 2 paused, 3 joining).</summary>
        public uint State
        {
            get { return Get<uint>("State"); }
        }
    }

    /// <summary>
    /// A cluster network (WMI class MSCluster_Network).
    /// </summary>
    public class MSCluster_Network : WmiObject
    {
        /// <summary>Wraps an MSCluster_Network object.</summary>
        public MSCluster_Network(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Network name.</summary>
        public string Name
        {
            get { return Get<string>("Name"); }
        }

        /// <summary>What the cluster uses the network for.</summary>
        public ClusterNetworkRole Role
        {
            get { return (ClusterNetworkRole)Get<uint>("Role"); }
        }

        /// <summary>Network address.</summary>
        public string Address
        {
            get { return Get<string>("Address"); }
        }

        /// <summary>Network mask.</summary>
        public string AddressMask
        {
            get { return Get<string>("AddressMask"); }
        }
    }
}
