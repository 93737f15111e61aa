/*
 * Connects to the cluster management provider on ComputerName, checks that the cluster namespace
 * exists, and returns the cluster object. Any failure is logged and rethrown.
 */
using System;
using EvveVex.Integrations.Common.Management;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    using Common.Management;
    using EvveVex.Integrations.Common.Management.root.MSCluster;

    public class QueryClusterResult : ManagementActionResult
    {
        public MSCluster_Cluster Cluster { get; set; }
    }

    public class QueryCluster : ManagementAction<QueryClusterResult>
    {
        public override QueryClusterResult Execute()
        {
            QueryClusterResult result = base.Execute() ?? new QueryClusterResult();

            try
            {
                var service = ClusterManagementProxy.Connect(ComputerName, Credential);
                // A missing namespace becomes an exception with a resource message, so the caller
                // gets an error rather than a null Cluster.
                if (!service.IsInstalled)
                    throw new Exception(Properties.Resources.ClusterNamespaceNotFound);

                result.Cluster = service.GetCluster();
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);
                throw;
            }

            // Success is reached only when the try block finishes without throwing.
            result.State = ResultState.Success;
            return result;
        }
    }
}
