// Stand-in for EvveVex.Integrations.Common.Management.ClusterManagementService (maker's shared library):
// failover cluster management over WMI (root\MSCluster) with the real System.Management.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security;
using EvveVex.Integrations.Common.Management.root.MSCluster;

namespace EvveVex.Integrations.Common.Management
{
    /// <summary>
    /// Management of a failover cluster.
    /// </summary>
    public interface IClusterManagementService : IDisposable
    {
        /// <summary>Gets whether the failover clustering WMI provider is there (the server is a cluster node).</summary>
        bool IsInstalled { get; }

        /// <summary>Returns the cluster.</summary>
        MSCluster_Cluster GetCluster();

        /// <summary>Returns the cluster nodes.</summary>
        IEnumerable<MSCluster_Node> GetNodes();

        /// <summary>Returns the cluster networks.</summary>
        IEnumerable<ClusterNetwork> GetClusterNetworks();
    }

    /// <summary>
    /// What a cluster uses a network for (MSCluster_Network.Role).
    /// </summary>
    public enum ClusterNetworkRole : uint
    {
        /// <summary>Not used by the cluster.</summary>
        None = 0,

        /// <summary>Cluster traffic only.</summary>
        Cluster = 1,

        /// <summary>Client traffic only.</summary>
        Client = 2,

        /// <summary>Cluster and client traffic.</summary>
        ClusterAndClient = 3
    }

    /// <summary>
    /// A network of a failover cluster.
    /// </summary>
    public class ClusterNetwork
    {
        /// <summary>Creates the network from its WMI object.</summary>
        public ClusterNetwork(MSCluster_Network network)
        {
            Network = network;
        }

        /// <summary>Gets the WMI object of the network.</summary>
        public MSCluster_Network Network { get; private set; }
    }

    /// <summary>
    /// Management of a failover cluster over WMI.
    /// </summary>
    public class ClusterManagementService : ManagementService, IClusterManagementService
    {
        /// <summary>
        /// Connects to a cluster node with the given account.
        /// </summary>
        public ClusterManagementService(string server, string user, SecureString password)
            : base(server, user, password, @"root\MSCluster")
        {
        }

        /// <inheritdoc />
        public MSCluster_Cluster GetCluster()
        {
            var cluster = GetInstances<MSCluster_Cluster>().FirstOrDefault();
            if (cluster == null)
                throw new InvalidOperationException(string.Format("{0} is not a member of a cluster.", Server));
            return cluster;
        }

        /// <inheritdoc />
        public IEnumerable<MSCluster_Node> GetNodes()
        {
            return GetInstances<MSCluster_Node>();
        }

        /// <inheritdoc />
        public IEnumerable<ClusterNetwork> GetClusterNetworks()
        {
            return GetInstances<MSCluster_Network>().Select(n => new ClusterNetwork(n)).ToList();
        }
    }
}
