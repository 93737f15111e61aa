using System.Net;
using System.Xml.Serialization;

namespace EvveVex.SmartDeployment.Templates.ProxmoxGuestOS
{
    /// <summary>
    /// A Linux bridge of a Proxmox node.
    /// </summary>
    public class NetworkBridgeConfiguration
    {
        /// <summary>
        /// Gets or sets the node it belongs to.
        /// </summary>
        public string HypervisorId { get; set; }

        /// <summary>
        /// Gets or sets the id the bindings and adapters name the bridge by.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the id of the bridge as the query found it.
        /// </summary>
        public string InventoryId { get; set; }

        /// <summary>
        /// Gets or sets the interface name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the wizard may not change the bridge.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the bridge is active on the node.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the bridge carries the node's management address.
        /// </summary>
        public bool IsManagement { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the bridge is VLAN aware.
        /// </summary>
        public bool VlanAware { get; set; }

        /// <summary>
        /// Gets or sets whether the bridge exists or the deployment creates it.
        /// </summary>
        public ConfigurationOperation Operation { get; set; }
    }

    /// <summary>
    /// A network of the VMs bound to a bridge of a node.
    /// </summary>
    public class NetworkBinding
    {
        /// <summary>
        /// Gets or sets the node it belongs to.
        /// </summary>
        public string HypervisorId { get; set; }

        /// <summary>
        /// Gets or sets the network.
        /// </summary>
        public string NetworkName { get; set; }

        /// <summary>
        /// Gets or sets the id of the bridge the network is bound to.
        /// </summary>
        public string NetworkBridgeId { get; set; }
    }

    /// <summary>
    /// The expert settings of a network on one node's VM: a fixed address, VLAN and initiator address.
    /// </summary>
    public class CustomPortConfiguration
    {
        /// <summary>
        /// Gets or sets the node it belongs to.
        /// </summary>
        public string HypervisorId { get; set; }

        /// <summary>
        /// Gets or sets the network.
        /// </summary>
        public string NetworkName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether these settings are used.
        /// </summary>
        public bool UseExpertMode { get; set; }

        /// <summary>
        /// Gets or sets the VM's fixed address on the network.
        /// </summary>
        [XmlIgnore]
        public IPAddress IpAddress { get; set; }

        /// <summary>
        /// Gets or sets the node's initiator address on the network (set on the bridges the deployment creates).
        /// </summary>
        [XmlIgnore]
        public IPAddress InitiatorIP { get; set; }

        /// <summary>
        /// Gets or sets the VLAN tag of the VM adapter (0: none).
        /// </summary>
        public int VlanId { get; set; }

        /// <summary>
        /// <see cref="IpAddress"/> as text, for the XML template.
        /// </summary>
        [XmlElement(nameof(IpAddress))]
        public string IpAddressText { get => IpAddress?.ToString(); set => IpAddress = NetworkConfiguration.Parse(value); }

        /// <summary>
        /// <see cref="InitiatorIP"/> as text, for the XML template.
        /// </summary>
        [XmlElement(nameof(InitiatorIP))]
        public string InitiatorIPText { get => InitiatorIP?.ToString(); set => InitiatorIP = NetworkConfiguration.Parse(value); }
    }

    /// <summary>
    /// A network of the storage server VMs: its role, range, DNS servers and gateway.
    /// </summary>
    public class NetworkConfiguration
    {
        /// <summary>
        /// Gets or sets the network name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the role of the network.
        /// </summary>
        public NetworkType NetworkType { get; set; }

        /// <summary>
        /// Gets or sets the network address.
        /// </summary>
        [XmlIgnore]
        public IPAddress Network { get; set; }

        /// <summary>
        /// Gets or sets the prefix length.
        /// </summary>
        public byte Cidr { get; set; }

        /// <summary>
        /// Gets or sets the DNS servers.
        /// </summary>
        [XmlIgnore]
        public IPAddress[] DnsServers { get; set; }

        /// <summary>
        /// Gets or sets the default gateway.
        /// </summary>
        [XmlIgnore]
        public IPAddress DefaultGateway { get; set; }

        /// <summary>
        /// Gets the network mask of <see cref="Cidr"/>.
        /// </summary>
        public IPAddress Netmask => Integrations.Common.Net.IPNetwork.ToNetmask(Cidr);

        /// <summary>
        /// <see cref="Network"/> as text, for the XML template.
        /// </summary>
        [XmlElement(nameof(Network))]
        public string NetworkText { get => Network?.ToString(); set => Network = Parse(value); }

        /// <summary>
        /// <see cref="DnsServers"/> as text, for the XML template.
        /// </summary>
        [XmlArray(nameof(DnsServers))]
        [XmlArrayItem("Server")]
        public string[] DnsServersText
        {
            get => DnsServers == null ? null : System.Array.ConvertAll(DnsServers, d => d.ToString());
            set => DnsServers = value == null ? null : System.Array.ConvertAll(value, Parse);
        }

        /// <summary>
        /// <see cref="DefaultGateway"/> as text, for the XML template.
        /// </summary>
        [XmlElement(nameof(DefaultGateway))]
        public string DefaultGatewayText { get => DefaultGateway?.ToString(); set => DefaultGateway = Parse(value); }

        internal static IPAddress Parse(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : IPAddress.Parse(value.Trim());
        }
    }
}
