using System.Management;
using System.Net;

namespace EvveVex.SmartDeployment.Actions.Internal
{
    /* https://docs.microsoft.com/en-us/previous-versions/windows/desktop/cmiprov/mscluster-property-resource-ip-address */
    /// <summary>
    /// Represents a Failover Cluster <c>MSCluster_Property_Resource_IP_Address</c> object.
    /// </summary>
    public class ClusterIpAddressData : InternalEntity
    {
        private const string AddressTag = "address";

        /// <summary>
        /// Creates a new <see cref="ClusterIpAddressData"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        public ClusterIpAddressData(ManagementBaseObject entity) : base(entity) { }

        /// <summary>
        /// Gets the IP address.
        /// </summary>
        public IPAddress Address
        {
            // The address is parsed on every read. A null value throws ArgumentNullException,
            // malformed text throws FormatException, and a missing property throws
            // KeyNotFoundException.
            get { return IPAddress.Parse(GetProperty<string>(AddressTag)); }
        }

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class
        {
            get { return "MSCluster_Property_Resource_IP_Address"; }
        }
    }
}
