/*
 * Reads the cluster networks from the cluster management provider and splits them by role.
 * Networks with role Cluster go into ClusterNetworks, and those with role ClusterAndClient go into
 * BothNetworks. Networks with any other role appear in neither list.
 */
namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    using Common.Management;
    using EvveVex.Integrations.Common.Management;
    using EvveVex.SmartDeployment.Common.Entity;
    using EvveVex.SmartDeployment.Common.Logging;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class QueryClusterNetworksResult : ManagementActionResult
    {
        public IEnumerable<ClusterNetwork> ClusterNetworks { get; set; }

        public IEnumerable<ClusterNetwork> BothNetworks { get; set; }
    }

    public class QueryClusterNetworks : ManagementAction<QueryClusterNetworksResult>
    {
        public override QueryClusterNetworksResult Execute()
        {
            QueryClusterNetworksResult result = base.Execute() ?? new QueryClusterNetworksResult();

            try
            {
                var service = ClusterManagementProxy.Connect(ComputerName, Credential);
                var networks = service.GetClusterNetworks();

                // Both Where calls are deferred: the role filters run against the returned
                // networks sequence each time a caller enumerates the properties, not here inside
                // the try.
                result.ClusterNetworks = networks.Where(n => n.Network.Role == ClusterNetworkRole.Cluster);
                result.BothNetworks = networks.Where(n => n.Network.Role == ClusterNetworkRole.ClusterAndClient);
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);
                throw;
            }

            result.State = ResultState.Success;
            return result;
        }
    }
}
