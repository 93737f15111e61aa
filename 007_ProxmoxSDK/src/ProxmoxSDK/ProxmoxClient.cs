namespace ProxmoxVE
{
    /// <summary>
    /// A client of one Proxmox VE cluster: its HTTP client (log in with <see cref="ProxmoxHttpClientBase.AuthenticateAsync"/>)
    /// and the services of its nodes, virtual machines, storages and networks.
    /// </summary>
    public class ProxmoxClient
    {
        public ProxmoxClient(string host, int port = 8006)
        {
            HttpClient = new ProxmoxHttpClient(host, port);
            Nodes = new NodeService(HttpClient);
            Vms = new VmService(HttpClient);
            Storage = new StorageService(HttpClient);
            Network = new NetworkService(HttpClient);
        }

        public ProxmoxHttpClient HttpClient { get; }
        public INodeService Nodes { get; }
        public IVmService Vms { get; }
        public StorageService Storage { get; }
        public NetworkService Network { get; }
    }
}
