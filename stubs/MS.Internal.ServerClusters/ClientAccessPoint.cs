// Stand-in for MS.Internal.ServerClusters.ClientAccessPoint, AddressType and NetworkConfigurationOptions (failover
// cluster object model): the networks a client access point of the given nodes can use, read from the nodes' cluster
// networks (WMI class MSCluster_Network in root\MSCluster) with the real System.Management.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;

namespace MS.Internal.ServerClusters
{
    /// <summary>
    /// Address family of a network.
    /// </summary>
    public enum AddressType
    {
        /// <summary>IPv4 network.</summary>
        IPv4,

        /// <summary>IPv6 network.</summary>
        IPv6
    }

    /// <summary>
    /// Which networks <see cref="ClientAccessPoint.ConfigureUnconfiguredNetworks"/> takes.
    /// </summary>
    [Flags]
    public enum NetworkConfigurationOptions
    {
        /// <summary>Only subnets that every node has.</summary>
        AddAllMatchingSubnets = 1,

        /// <summary>Networks of every role, not only those that carry client traffic.</summary>
        AddAllNetworkResources = 2
    }

    /// <summary>
    /// A network a client access point can be given an address on.
    /// </summary>
    public class ClientAccessPointNetwork
    {
        /// <summary>Gets the cluster network's name.</summary>
        public string Name { get; internal set; }

        /// <summary>Gets the network address.</summary>
        internal string Address { get; set; }

        /// <summary>Gets the network mask (IPv4) or prefix (IPv6).</summary>
        internal string AddressMask { get; set; }

        /// <summary>Gets the address family.</summary>
        public AddressType AddressType { get; internal set; }
    }

    /// <summary>
    /// The client access point (name and addresses) of a cluster role on a set of nodes.
    /// </summary>
    public class ClientAccessPoint
    {
        private const uint ClientRole = 2;
        private readonly List<string> _nodes;
        private readonly List<ClientAccessPointNetwork> _unconfigured = new List<ClientAccessPointNetwork>();

        /// <summary>
        /// Creates the access point of the given nodes.
        /// </summary>
        public ClientAccessPoint(StringCollection nodes)
        {
            if (nodes == null || nodes.Count == 0)
                throw new ArgumentException("At least one node is needed.", "nodes");
            _nodes = nodes.Cast<string>().ToList();
        }

        /// <summary>
        /// Gets the networks found by <see cref="ConfigureUnconfiguredNetworks"/> that have no address of the access point yet.
        /// </summary>
        public IList<ClientAccessPointNetwork> UnconfiguredNetworks
        {
            get { return _unconfigured; }
        }

        /// <summary>
        /// Reads the cluster networks of the nodes and keeps those the options allow.
        /// </summary>
        public void ConfigureUnconfiguredNetworks(NetworkConfigurationOptions options)
        {
            var perNode = _nodes.Select(ReadNetworks).ToList();
            var allRoles = (options & NetworkConfigurationOptions.AddAllNetworkResources) != 0;
            var matching = (options & NetworkConfigurationOptions.AddAllMatchingSubnets) != 0;

            _unconfigured.Clear();
            foreach (var network in perNode[0])
            {
                if (!allRoles && (network.Key & ClientRole) == 0)
                    continue;
                if (matching && !perNode.All(n => n.Any(o => SameSubnet(o.Value, network.Value))))
                    continue;
                if (_unconfigured.Any(n => SameSubnet(n, network.Value)))
                    continue;
                _unconfigured.Add(network.Value);
            }
        }

        private static bool SameSubnet(ClientAccessPointNetwork a, ClientAccessPointNetwork b)
        {
            return string.Equals(a.Address, b.Address, StringComparison.OrdinalIgnoreCase)
                && string.Equals(a.AddressMask, b.AddressMask, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The cluster networks of a node (MSCluster_Network), with their roles.
        /// </summary>
        private static List<KeyValuePair<uint, ClientAccessPointNetwork>> ReadNetworks(string node)
        {
            var options = new ConnectionOptions { Authentication = AuthenticationLevel.PacketPrivacy, Impersonation = ImpersonationLevel.Impersonate };
            var scope = new ManagementScope(string.Format(@"\\{0}\root\MSCluster", node), options);
            scope.Connect();
            using (var searcher = new ManagementObjectSearcher(scope, new ObjectQuery("SELECT Name, Role, Address, AddressMask FROM MSCluster_Network")))
            {
                var result = new List<KeyValuePair<uint, ClientAccessPointNetwork>>();
                foreach (ManagementBaseObject network in searcher.Get())
                {
                    var address = Convert.ToString(network["Address"]);
                    IPAddress ip;
                    var family = IPAddress.TryParse(address, out ip) && ip.AddressFamily == AddressFamily.InterNetworkV6 ? AddressType.IPv6 : AddressType.IPv4;
                    result.Add(new KeyValuePair<uint, ClientAccessPointNetwork>(Convert.ToUInt32(network["Role"]), new ClientAccessPointNetwork
                    {
                        Name = Convert.ToString(network["Name"]),
                        Address = address,
                        AddressMask = Convert.ToString(network["AddressMask"]),
                        AddressType = family
                    }));
                }
                return result;
            }
        }
    }
}
