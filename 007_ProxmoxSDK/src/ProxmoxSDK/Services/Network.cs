using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProxmoxVE
{
    public class NetworkService
    {
        private readonly ProxmoxHttpClient _client;

        public NetworkService(ProxmoxHttpClient client)
        {
            _client = client;
        }

        public async Task<ApiResponse> ListNetworks(string node)
        {
            return await _client.GetAsync($"/nodes/{node}/network");
        }

        public async Task<ApiResponse> CreateNetwork(string node, string iface, string type, bool? autostart = null, string bridgePorts = null)
        {
            var parameters = new Dictionary<string, object>()
            {
                { "iface", iface },
                { "type", type },
                { "autostart", autostart },
                { "bridge_ports", bridgePorts }
            };

            return await _client.PostAsync($"/nodes/{node}/network", parameters);
        }

        public async Task<ApiResponse> UpdateNetwork(string node, string iface, string type, string cidr = null, string comments = null)
        {
            var parameters = new Dictionary<string, object>()
            {
                { "type", type },
                { "cidr", cidr },
                { "comments", comments }
            };

            return await _client.PutAsync($"/nodes/{node}/network/{iface}", parameters);
        }

        // Applies the pending network changes of the node; the reply holds the task UPID.
        public async Task<ApiResponse> ReloadNetworkConfig(string node)
        {
            return await _client.PutAsync($"/nodes/{node}/network");
        }
    }
}
