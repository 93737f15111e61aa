/*
 * Connects to the cluster management provider on ComputerName with Credential and returns the
 * cluster's nodes as reported by GetNodes. Connection or query errors are written to the
 * deployment log and rethrown. State becomes Success only when both calls complete without an
 * exception.
 */
using System;
using System.Collections.Generic;
using EvveVex.Integrations.Common.Management;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    using Common.Management;
    using EvveVex.Integrations.Common.Management.root.MSCluster;
    using EvveVex.Integrations.Common.Management.root.virtualization.v2;

    public class QueryClusterNodesResult : ManagementActionResult
    {
        public IEnumerable<MSCluster_Node> Nodes { get; set; }
    }

    public class QueryClusterNodes : ManagementAction<QueryClusterNodesResult>
    {
        public override QueryClusterNodesResult Execute()
        {
            QueryClusterNodesResult result = base.Execute() ?? new QueryClusterNodesResult();

            try
            {
                var service = ClusterManagementProxy.Connect(ComputerName, Credential);
                // Nodes holds whatever sequence the service returns; no filtering or copying
                // happens here.
                result.Nodes = service.GetNodes();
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
