/*
 * Lists the nodes of the Proxmox cluster through the shared client and returns each node's name
 * and status. The client is taken from ProxmoxClusterClient as already initialized and
 * authenticated, so QueryProxmoxCluster must have succeeded earlier. A non-success API response
 * becomes an exception carrying the reason phrase. Any failure is logged and rethrown, so Nodes is
 * set only on full success.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using ProxmoxVE;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs {
    public class QueryProxmoxClusterNodesResult : ManagementActionResult {
        public IEnumerable<ProxmoxNode> Nodes { get; set; }
    }

    public class QueryProxmoxClusterNodes : ManagementAction<QueryProxmoxClusterNodesResult> {

        public override QueryProxmoxClusterNodesResult Execute() {
            QueryProxmoxClusterNodesResult result = base.Execute() ?? new QueryProxmoxClusterNodesResult();

            try {
                Task<ProxmoxVE.ApiResponse> responseTask =
                    ProxmoxClusterClient.GetClient().Nodes.ListNodes();
                responseTask.Wait();
                if (responseTask.Result.IsSuccess) {
                    List<DynamicDictionary> nodes = responseTask.Result.ResponseContent.data;
                    List<ProxmoxNode> proxmoxNodeList = new List<ProxmoxNode>();
                    foreach (var node in nodes) {
                        String name = node.GetString("node");
                        String status = node.GetString("status");
                        // Enum.Parse is case-sensitive and throws on a status text that matches no
                        // ProxmoxNodeStatus member. One unknown node status fails the whole query.
                        proxmoxNodeList.Add(new ProxmoxNode { Name = name, Status = (ProxmoxNodeStatus)Enum.Parse(typeof(ProxmoxNodeStatus), status) });
                    }

                    result.Nodes = proxmoxNodeList;
                    result.State = ResultState.Success;
                }
                else
                    throw new Exception("Proxmox list nodes task returned: " + responseTask.Result.ReasonPhrase);

            } catch (Exception exc) {
                DeploymentLog.Write(exc);
                throw;
            }

            result.State = ResultState.Success;
            return result;
        }
    }

}
