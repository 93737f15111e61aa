namespace EvveVex.SmartDeployment.Actions.Internal
{
    using System;
    using System.Management;

    /// <summary>
    /// Wraps a network protocol entry in root\cimv2. It maps the free-text protocol name onto
    /// NetworkProtocolName.
    /// </summary>
    public class NetworkProtocol : InternalEntity
    {
        private const string __Namespace = @"root\cimv2";
        /// <summary>
        /// Class name.
        /// </summary>
        private const string ClassTag = "win32_networkprotocol";
        /// <summary>
        /// The name property.
        /// </summary>
        private const string NameTag = "name";
        /// <summary>
        /// The TCP/IPv4 name.
        /// </summary>
        public const string TcpIpv4Name = "TCP/IP";
        /// <summary>
        /// The TCP/IPv6 name.
        /// </summary>
        public const string TcpIpv6Name = "TCP/IPv6";


        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkProtocol"/> class.
        /// </summary>
        public NetworkProtocol()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkProtocol"/> class.
        /// </summary>
        /// <param name="entity"> Entity. </param>
        public NetworkProtocol(ManagementBaseObject entity)
            : base(entity)
        {
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name => GetProperty<string>(NameTag);

        /// <summary>
        /// Gets the <see cref="NetworkProtocolName"/> value.
        /// </summary>
        public NetworkProtocolName NetworkProtocolName
        {
            get
            {
                // Stays Unknown when the name contains neither marker, in any letter case.
                var protocolName = NetworkProtocolName.Unknown;

                // IPv6 must be tested first. "TCP/IP" is a substring of "TCP/IPv6", so testing
                // IPv4 first would classify every IPv6 protocol as IPv4. A null Name throws here.
                if (Name.IndexOf(TcpIpv6Name, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    protocolName = NetworkProtocolName.TcpIpv6;
                }
                else if (Name.IndexOf(TcpIpv4Name, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    protocolName = NetworkProtocolName.TcpIpv4;
                }

                return protocolName;
            }
        }

        /// <summary>
        /// Gets the WMI namespace.
        /// </summary>
        public override string Namespace => __Namespace;

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class => ClassTag;
    }
}
