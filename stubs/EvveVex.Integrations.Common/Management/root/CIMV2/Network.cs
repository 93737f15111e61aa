// Stand-in for the network classes of root.CIMV2 of EvveVex.Integrations.Common (maker's shared library): the typed
// WMI classes Win32_NetworkAdapter and Win32_NetworkAdapterConfiguration, and the IP configuration of an interface.
using System.Collections.Generic;
using System.Management;
using System.Net;

namespace EvveVex.Integrations.Common.Management.root.CIMV2
{
    /// <summary>
    /// A network adapter (WMI class Win32_NetworkAdapter).
    /// </summary>
    public class Win32_NetworkAdapter : WmiObject
    {
        /// <summary>Wraps a Win32_NetworkAdapter object.</summary>
        public Win32_NetworkAdapter(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Device id.</summary>
        public string DeviceId
        {
            get { return Get<string>("DeviceID"); }
        }

        /// <summary>Adapter name (the driver's description).</summary>
        public string Name
        {
            get { return Get<string>("Name"); }
        }

        /// <summary>Connection name shown in Network Connections.</summary>
        public string NetConnectionId
        {
            get { return Get<string>("NetConnectionID"); }
        }

        /// <summary>MAC address (AA:BB:CC:DD:EE:FF).</summary>
        public string MacAddress
        {
            get { return Get<string>("MACAddress"); }
        }

        /// <summary>Interface index.</summary>
        public uint InterfaceIndex
        {
            get { return Get<uint>("InterfaceIndex"); }
        }
    }

    /// <summary>
    /// The settings of a network adapter (WMI class Win32_NetworkAdapterConfiguration).
    /// </summary>
    public class Win32_NetworkAdapterConfiguration : WmiObject
    {
        /// <summary>Wraps a Win32_NetworkAdapterConfiguration object.</summary>
        public Win32_NetworkAdapterConfiguration(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Whether DHCP is on.</summary>
        public bool DhcpEnabled
        {
            get { return Get<bool>("DHCPEnabled"); }
        }

        /// <summary>IP addresses.</summary>
        public string[] IpAddress
        {
            get { return Get<string[]>("IPAddress"); }
        }

        /// <summary>Subnet masks (IPv4) and prefix lengths (IPv6).</summary>
        public string[] IpSubnet
        {
            get { return Get<string[]>("IPSubnet"); }
        }

        /// <summary>Default gateways.</summary>
        public string[] DefaultIpGateway
        {
            get { return Get<string[]>("DefaultIPGateway"); }
        }

        /// <summary>DNS servers.</summary>
        public string[] DnsServerSearchOrder
        {
            get { return Get<string[]>("DNSServerSearchOrder"); }
        }
    }

    /// <summary>
    /// Which settings store of an IP interface to read.
    /// </summary>
    public enum NetPolicyStore : byte
    {
        /// <summary>The settings kept across restarts.</summary>
        PersistentStore = 0,

        /// <summary>The settings in effect.</summary>
        ActiveStore = 1
    }

    /// <summary>
    /// An IP address of an interface.
    /// </summary>
    public class NetIpAddress
    {
        /// <summary>The address.</summary>
        public IPAddress IpAddress { get; set; }

        /// <summary>Prefix length of its network.</summary>
        public byte PrefixLength { get; set; }

        /// <summary>True for an IPv4 address.</summary>
        public bool IsIpv4 { get; set; }
    }

    /// <summary>
    /// The IPv4 settings of an interface.
    /// </summary>
    public class NetIpInterface
    {
        /// <summary>Whether DHCP is on.</summary>
        public bool Dhcp { get; set; }
    }

    /// <summary>
    /// The IP configuration of a network interface.
    /// </summary>
    public class NetIpConfiguration
    {
        /// <summary>Interface index.</summary>
        public uint InterfaceIndex { get; set; }

        /// <summary>The interface's IPv4 settings (null when IPv4 is not bound).</summary>
        public NetIpInterface Ipv4Interface { get; set; }

        /// <summary>IP addresses.</summary>
        public IEnumerable<NetIpAddress> IpAddresses { get; set; }

        /// <summary>Default gateways.</summary>
        public IPAddress[] DefaultGateways { get; set; }

        /// <summary>DNS servers.</summary>
        public IPAddress[] DnsServers { get; set; }
    }
}
