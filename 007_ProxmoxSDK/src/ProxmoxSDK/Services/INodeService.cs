using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProxmoxVE
{
    /// <summary>
    /// Calls on the cluster's nodes: nodes, status, tasks, disks and iSCSI scan.
    /// </summary>
    public interface INodeService
    {
        Task<ApiResponse> ListNodes();
        Task<ApiResponse> GetNodeStatus(string node);
        Task<ApiResponse> GetTaskStatus(string node, object upid);
        Task<ApiResponse> GetTaskLog(string node, object upid, Dictionary<string, object> options = null);
        Task<ApiResponse> ListDisks(string node, bool? include_partitions = null, bool? skipsmart = null, string type = null);
        Task<ApiResponse> ScanISCSI(string node, string portal);
    }
}
