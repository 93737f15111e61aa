// Stand-in for EvveVex.Integrations.Common.Management.ClusterManagementService (maker's shared library):
// failover cluster management over WMI (root\MSCluster) with the real System.Management.
using System;
using System.Security;

namespace EvveVex.Integrations.Common.Management
{
    /// <summary>
    /// Management of a failover cluster.
    /// </summary>
    public interface IClusterManagementService : IDisposable
    {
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
    }
}
