/*
 * Maps node-level Proxmox API calls onto one shared ProxmoxHttpClient. Each method builds a path
 * under /nodes/{node} and picks GET, POST or DELETE, putting optional arguments into a dictionary.
 * The client drops the arguments left null and sends bools as 1/0. For GET and DELETE the
 * parameters become the query string; for POST they form the JSON body. Node names, UPIDs and
 * directory names are interpolated into the path without escaping.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProxmoxVE
{
    public class NodeService : INodeService
    {
        private readonly ProxmoxHttpClient _client;

        public NodeService(ProxmoxHttpClient client)
        {
            _client = client;
        }

        public async Task<ApiResponse> ListNodes()
        {
            return await _client.GetAsync($"/nodes");
        }

        public async Task<ApiResponse> GetNodeStatus(string node)
        {
            return await _client.GetAsync($"/nodes/{node}/status");
        }

        /// <summary>
        /// Reboot and shutdown post to the same status endpoint and differ only in the "command"
        /// value.
        /// </summary>
        public async Task<ApiResponse> RebootNode(string node)
        {
            return await _client.PostAsync($"/nodes/{node}/status", new Dictionary<string, object>() { { "command", "reboot" } });
        }

        public async Task<ApiResponse> ShutdownNode(string node)
        {
            return await _client.PostAsync($"/nodes/{node}/status", new Dictionary<string, object>() { { "command", "shutdown" } });
        }

        public async Task<ApiResponse> GetReport(string node)
        {
            return await _client.GetAsync($"/nodes/{node}/report");
        }

        /// <summary>
        /// The filter dictionary is passed through unchanged and becomes the query string, subject
        /// to the client's null and bool handling.
        /// </summary>
        public async Task<ApiResponse> ListTasks(string node, Dictionary<string, object> filter = null)
        {
            return await _client.GetAsync($"/nodes/{node}/tasks", filter);
        }

        /// <summary>
        /// upid is inserted with ToString, so a UPID containing characters that are special in URLs
        /// changes the path as sent.
        /// </summary>
        public async Task<ApiResponse> GetTaskStatus(string node, object upid)
        {
            return await _client.GetAsync($"/nodes/{node}/tasks/{upid}/status");
        }

        public async Task<ApiResponse> GetTaskLog(string node, object upid, Dictionary<string, object> options = null)
        {
            return await _client.GetAsync($"/nodes/{node}/tasks/{upid}/log", options);
        }

        public async Task<ApiResponse> StopTask(string node, object upid)
        {
            return await _client.DeleteAsync($"/nodes/{node}/tasks/{upid}");
        }

        /// <summary>
        /// The wire names are hyphenated ("include-partitions") even though the C# parameter uses
        /// an underscore. ListDisks(node, true) sends "?include-partitions=1".
        /// </summary>
        public async Task<ApiResponse> ListDisks(string node, bool? include_partitions = null, bool? skipsmart = null, string type = null)
        {
            var parameters = new Dictionary<string, object>
            {
                { "include-partitions", include_partitions },
                { "skipsmart", skipsmart },
                { "type", type }
            };

            return await _client.GetAsync($"/nodes/{node}/disks/list", parameters);
        }

        public async Task<ApiResponse> Initgpt(string node, string disk, string uuid = null)
        {
            var parameters = new Dictionary<string, object>
            {
                { "disk", disk },
                { "uuid", uuid }
            };

            return await _client.PostAsync($"/nodes/{node}/disks/initgpt", parameters);
        }

        /// <summary>
        /// Unlike the hyphenated keys elsewhere in this class, "add_storage" is sent with an
        /// underscore, exactly as written here.
        /// </summary>
        public async Task<ApiResponse> CreateDirectory(string node, string device, string name, bool? add_storage = null, string filesystem = null)
        {
            var parameters = new Dictionary<string, object>
            {
                { "device", device },
                { "name", name },
                { "add_storage", add_storage },
                { "filesystem", filesystem }
            };

            return await _client.PostAsync($"/nodes/{node}/disks/directory", parameters);

        }

        /// <summary>
        /// This is a DELETE, so the cleanup flags travel in the query string. cleanup_config true
        /// gives "?cleanup-config=1".
        /// </summary>
        public async Task<ApiResponse> DeleteDirectory(string node, string directoryName, bool? cleanup_config = null, bool? cleanup_disks = null)
        {
            var parameters = new Dictionary<string, object>
            {
                { "cleanup-config", cleanup_config },
                { "cleanup-disks", cleanup_disks }
            };

            return await _client.DeleteAsync($"/nodes/{node}/disks/directory/{directoryName}", parameters);

        }

        /// <summary>
        /// The portal goes into the URL-encoded query string, not the path.
        /// </summary>
        public async Task<ApiResponse> ScanISCSI(string node, string portal)
        {
            var parameters = new Dictionary<string, object>
            {
                { "portal", portal }
            };

            return await _client.GetAsync($"/nodes/{node}/scan/iscsi", parameters);
        }


    }
}
