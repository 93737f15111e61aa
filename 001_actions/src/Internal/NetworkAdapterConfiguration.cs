namespace EvveVex.SmartDeployment.Actions.Internal
{
    using System.Linq;
    using System.Management;
    using System.Collections.Generic;
    using System.Net;

    /// <summary>
    /// Describes a network adapter configuration component.
    /// </summary>
    public class NetworkAdapterConfiguration : InternalEntity
    {
        /// <summary>
        /// Namespace returns this value, so every instance of this class is addressed in
        /// root\cimv2.
        /// </summary>
        private const string __Namespace = @"root\cimv2";
        /// <summary>
        /// Class name.
        /// </summary>
        private const string ClassTag = "win32_networkadapterconfiguration";
        /// <summary>
        /// Index property.
        /// </summary>
        private const string IndexTag = "index";
        /// <summary>
        /// Description property.
        /// </summary>
        private const string DescriptionTag = "description";
        /// <summary>
        /// DHCP enabled property.
        /// </summary>
        private const string DhcpEnabledTag = "dhcpenabled";
        /// <summary>
        /// IP enabled property.
        /// </summary>
        private const string IpEnabledTag = "ipenabled";
        /// <summary>
        /// MAC address property.
        /// </summary>
        private const string MacAddressTag = "macaddress";
        /// <summary>
        /// IP address property.
        /// </summary>
        private const string IpAddressTag = "ipaddress";
        /// <summary>
        /// IP subnet property.
        /// </summary>
        private const string IpSubnetTag = "ipsubnet";
        /// <summary>
        /// Default IP gateway property.
        /// </summary>
        private const string DefaultIpGatewayTag = "defaultipgateway";
        /// <summary>
        /// DNS server search order property.
        /// </summary>
        private const string DnsServerSearchOrderTag = "dnsserversearchorder";
        /// <summary>
        /// Setting identifier property.
        /// </summary>
        private const string SettingIdTag = "settingid";
        /// <summary>
        /// Enable DHCP function.
        /// </summary>
        private const string EnableDhcpTag = "enabledhcp";
        /// <summary>
        /// Enable static function.
        /// </summary>
        private const string EnableStaticTag = "enablestatic";
        /// <summary>
        /// Set DNS server search order function.
        /// </summary>
        private const string SetDnsServerSearchOrderTag = "setdnsserversearchorder";
        /// <summary>
        /// Set gateways function.
        /// </summary>
        private const string SetGatewaysTag = "setgateways";

        
        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkAdapterConfiguration"/> class.
        /// </summary>
        public NetworkAdapterConfiguration()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkAdapterConfiguration"/> class.
        /// </summary>
        /// <param name="entity"> Entity. </param>
        public NetworkAdapterConfiguration(ManagementBaseObject entity)
            : base(entity)
        {
        }

        /// <summary>
        /// Gets the index.
        /// </summary>
        public long Index => GetProperty<uint>(IndexTag);

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description => GetProperty<string>(DescriptionTag);
        
        /// <summary>
        /// Gets a value indicating whether DHCP is enabled.
        /// </summary>
        public bool DhcpEnabled => GetProperty<bool>(DhcpEnabledTag);

        /// <summary>
        /// Gets a value indicating whether IP is enabled.
        /// </summary>
        public bool IpEnabled => GetProperty<bool>(IpEnabledTag);

        /// <summary>
        /// Gets the MAC address.
        /// </summary>
        public string MacAddress => GetProperty<string>(MacAddressTag);

        /// <summary>
        /// Gets the IP addresses.
        /// </summary>
        public IPAddress[] IpAddress
        {
            get
            {
                // The address list may be missing. Each getter of this kind returns an empty array
                // rather than null, so callers can enumerate without a null check.
                string[] addresses = GetProperty<string[]>(IpAddressTag);
                if (addresses == null)
                {
                    return new IPAddress[0];
                }

                // IPAddress.Parse throws a FormatException on any malformed entry, and an
                // ArgumentNullException on a null element. One bad string fails the whole getter
                // rather than being skipped.
                return addresses.Select(IPAddress.Parse).ToArray();
            }
        }

        /// <summary>
        /// Gets the IP subnet.
        /// </summary>
        public IPAddress[] IpSubnet
        {
            get
            {
                // Subnet masks come back as dotted strings and are parsed the same way as
                // addresses. The order is kept, so index i here pairs with index i of IpAddress.
                string[] subnets = GetProperty<string[]>(IpSubnetTag);
                if (subnets == null)
                {
                    return new IPAddress[0];
                }

                return subnets.Select(IPAddress.Parse).ToArray();
            }
        }

        /// <summary>
        /// Gets the default gateway.
        /// </summary>
        public IPAddress[] DefaultGateway
        {
            get
            {
                // A missing gateway list yields an empty array, not null.
                string[] gateways = GetProperty<string[]>(DefaultIpGatewayTag);
                if (gateways == null)
                {
                    return new IPAddress[0];
                }

                return gateways.Select(IPAddress.Parse).ToArray();
            }
        }

        /// <summary>
        /// Gets the DNS servers.
        /// </summary>
        public IPAddress[] DnsServer
        {
            get
            {
                // The search order is kept exactly as stored. The first element is the first DNS
                // server tried.
                string[] dnsServers = GetProperty<string[]>(DnsServerSearchOrderTag);
                if (dnsServers == null)
                {
                    return new IPAddress[0];
                }

                return dnsServers.Select(IPAddress.Parse).ToArray();
            }
        }

        /// <summary>
        /// Gets the settings identifier.
        /// </summary>
        public string SettingId => GetProperty<string>(SettingIdTag);

        /// <summary>
        /// Gets the WMI namespace.
        /// </summary>
        public override string Namespace => __Namespace;

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class => ClassTag;

        /// <summary>
        /// Enables DHCP.
        /// </summary>
        /// <returns> WMI result code. </returns>
        public virtual long EnableDhcp()
        {
            // This method passes no input arguments. The (uint) cast unboxes the return value and
            // throws InvalidCastException if it is boxed as any other type; the result is then
            // widened to long.
            return (uint)InvokeFunction(EnableDhcpTag, new Dictionary<string, object>())[ReturnValueTag];
        }

        /// <summary>
        /// Enables a static IP configuration.
        /// </summary>
        /// <returns> WMI result code. </returns>
        /// <param name="ipList"> IP list. </param>
        /// <param name="subnetIpList"> Subnet IP list. </param>
        public virtual long EnableStatic(
            IPAddress[] ipList,
            IPAddress[] subnetIpList)
        {
            // Both arrays are passed as given. Nothing here checks that they have the same length
            // or pairs each address with its mask.
            var parameterList = new Dictionary<string, object>
                {
                    { IpAddressTag, ipList },
                    { "SubnetMask", subnetIpList }
                };
            // Same unboxing rule as EnableDhcp: the return value must be boxed as uint.
            return (uint)InvokeFunction(EnableStaticTag, parameterList)[ReturnValueTag];
        }

        /// <summary>
        /// Sets the DNS server search order.
        /// </summary>
        /// <returns> WMI result code. </returns>
        /// <param name="ipList"> IP list. </param>
        public virtual long SetDNSServerSearchOrder(IPAddress[] ipList)
        {
            // The order of ipList becomes the DNS search order.
            var parameterList = new Dictionary<string, object>
                {
                    { DnsServerSearchOrderTag, ipList }
                };
            // The return code is unboxed as uint and widened to long, as in the other methods
            // here.
            return (uint)InvokeFunction(SetDnsServerSearchOrderTag, parameterList)[ReturnValueTag];
        }

        /// <summary>
        /// Sets the gateways.
        /// </summary>
        /// <returns> WMI result code. </returns>
        /// <param name="ipList"> IP list. </param>
        public virtual long SetGateways(IPAddress[] ipList)
        {
            // The gateway list is passed under the same tag that the DefaultGateway getter reads.
            var parameterList = new Dictionary<string, object>
                {
                    { DefaultIpGatewayTag, ipList }
                };
            // The return value must be boxed as uint, or the cast throws.
            return (uint)InvokeFunction(SetGatewaysTag, parameterList)[ReturnValueTag];
        }
    }
}
