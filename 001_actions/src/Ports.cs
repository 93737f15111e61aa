/*
 * Host port types behind IHostPort. HostPort stores the name and defaults PortType to Unknown and
 * the physical name to empty. Each subclass overrides the getters to return its own type:
 * iSCSIPort also carries two address configurations, one from the adapter configuration and one
 * from the registry, plus a MAC-based physical name, while FCPort formats its byte name as hex.
 */
using System.Linq;
using System.Net;

namespace EvveVex.SmartDeployment.Actions
{
    public abstract class HostPort : IHostPort
    {
        protected HostPort(string name)
        {
            Name = name;
            // These defaults only show through in a subclass that does not override the getters;
            // all three subclasses here override PortType.
            this.PortType = PortType.Unknown;
            this.__PhysicalName = string.Empty;
        }

        public string Name { get; private set; }
        public virtual PortType PortType { get; private set; }
        public virtual string __PhysicalName { get; private set; }
    }
    public class iSCSIInitiatorPort : HostPort
    {
        public iSCSIInitiatorPort(string name) : base(name) { }
        public override PortType PortType { get { return PortType.iSCSIInitiator; } }
    }
    public class iSCSIPortConfig
    {
        /// <summary>
        /// Each array holds the addresses of one kind, and an array may be empty when nothing was
        /// found.
        /// </summary>
        public iSCSIPortConfig(long index, bool dhcpEnabled, IPAddress[] ipAddress, IPAddress[] ipSubnet,
            IPAddress[] defaultGateway, IPAddress[] dnsServer)
        {
            Index = index;
            DhcpEnabled = dhcpEnabled;
            IpAddress = ipAddress;
            IpSubnet = ipSubnet;
            DefaultGateway = defaultGateway;
            DnsServer = dnsServer;
        }

        public long Index { get; private set; }
        public bool DhcpEnabled { get; private set; }
        public IPAddress[] IpAddress { get; private set; }
        public IPAddress[] IpSubnet { get; private set; }
        public IPAddress[] DefaultGateway { get; private set; }
        public IPAddress[] DnsServer { get; private set; }
    }
    public class iSCSIPort : HostPort
    {
        /// <summary>
        /// The first argument becomes the base Name; the second configuration is stored separately
        /// as __RegIPv4Config.
        /// </summary>
        public iSCSIPort(string name, string description, string deviceId, long index, string macAddress, iSCSIPortConfig config, iSCSIPortConfig __regIPv4Config) : base(name)
        {
            DeviceId = deviceId;
            Index = index;
            Description = description;
            MacAddress = macAddress;
            Config = config;
            this.__RegIPv4Config = __regIPv4Config;
        }

        public string DeviceId { get; private set; }
        public long Index { get; private set; }
        public string Description { get; private set; }
        public string MacAddress { get; private set; }
        public iSCSIPortConfig Config { get; private set; }
        public iSCSIPortConfig __RegIPv4Config { get; private set; }

        public override PortType PortType { get { return PortType.iSCSI; } }
        /// <summary>
        /// Colons in the MAC become dashes, so "00:11:22:33:44:55" gives "MAC:00-11-22-33-44-55"; a
        /// null MacAddress throws here.
        /// </summary>
        public override string __PhysicalName { get { return $"MAC:{MacAddress.Replace(':', '-')}"; } }
    }
    public class FCPort : HostPort
    {
        /// <summary>
        /// The base Name uses the dash-separated form, while __PhysicalName uses the same bytes
        /// with no separator.
        /// </summary>
        public FCPort(byte[] name) : base(ToPortName(name))
        {
            _portName = name;
        }

        public override PortType PortType { get { return PortType.FC; } }
        /// <summary>
        /// Uses an empty separator, so bytes 0x10 and 0xAB give "10ab" instead of "10-ab".
        /// </summary>
        public override string __PhysicalName { get { return $"{ToPortName(this._portName, "")}"; } }
        public byte[] PortName { get { return _portName; } }

        private readonly byte[] _portName; 
        /// <summary>
        /// Adds the separator before each byte as two lowercase hex digits, then trims separator
        /// characters from both ends. For bytes 0x01 and 0x2F this builds "-01-2f" and returns
        /// "01-2f". An empty array gives an empty string, and null throws.
        /// </summary>
        public static string ToPortName(byte[] name, string separator = "-")
        {
            // create the string
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            for (var i = 0; i < name.Length; i++)
            {
                // add byte converted to hexa
                builder.Append(separator);
                builder.Append(name[i].ToString("x2"));
            }

            // Return the port name
            return builder.ToString().Trim(separator.ToCharArray());
        }
    }
}
