using System.Net;
using System.Xml.Serialization;

namespace EvveVex.SmartDeployment.Templates.ProxmoxGuestOS
{
    /// <summary>
    /// A Linux bridge of a Proxmox node.
    /// </summary>
    public class NetworkBridgeConfiguration
    {
        public string HypervisorId { get; set; }
        public string Id { get; set; }
        public string InventoryId { get; set; }
        public string Name { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsActive { get; set; }
        public bool IsManagement { get; set; }
        public bool VlanAware { get; set; }
        public ConfigurationOperation Operation { get; set; }
    }

    /// <summary>
    /// A network of the VMs bound to a bridge of a node.
    /// </summary>
    public class NetworkBinding
    {
        public string HypervisorId { get; set; }
        public string NetworkName { get; set; }
        public string NetworkBridgeId { get; set; }
    }

    /// <summary>
    /// The expert settings of a network on one node's VM: a fixed address, VLAN and initiator address.
    /// </summary>
    public class CustomPortConfiguration
    {
        public string HypervisorId { get; set; }
        public string NetworkName { get; set; }
        public bool UseExpertMode { get; set; }

        [XmlIgnore]
        public IPAddress IpAddress { get; set; }

        [XmlIgnore]
        public IPAddress InitiatorIP { get; set; }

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
        public string Name { get; set; }
        public NetworkType NetworkType { get; set; }

        [XmlIgnore]
        public IPAddress Network { get; set; }

        public byte Cidr { get; set; }

        [XmlIgnore]
        public IPAddress[] DnsServers { get; set; }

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
