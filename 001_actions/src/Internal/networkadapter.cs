using System.Management;

namespace EvveVex.SmartDeployment.Actions.Internal
{
    /// <summary>
    /// Represents a local <c>Win32_NetworkAdapter</c> object.
    /// </summary>
    /// <remarks>
    /// https://docs.microsoft.com/en-us/previous-versions/windows/desktop/wmisdk/win32-networkadapter
    /// </remarks>
    public class NetworkAdapter : InternalEntity
    {
        /// <summary>
        /// This class is not a LogicalDevice subclass, so it redeclares the root\cimv2 namespace
        /// and the common device properties.
        /// </summary>
        private const string __Namespace = @"root\cimv2";
        private const string ClassTag = "win32_networkadapter";

        private const string DeviceIdTag = "deviceid";
        private const string NameTag = "name";
        private const string DescriptionTag = "description";
        private const string IndexTag = "index";
        private const string MacAddressTag = "macaddress";
        private const string NetConnectionIdTag = "netconnectionid";
        private const string NetConnectionStatusTag = "netconnectionstatus";
        private const string NetEnabledTag = "netenabled";
        private const string PhysicalAdapterTag = "physicaladapter";
        private const string PnpDeviceIdTag = "pnpdeviceid";

        /// <summary>
        /// Creates a new <see cref="NetworkAdapter"/> instance.
        /// </summary>
        public NetworkAdapter() { }
        /// <summary>
        /// Creates a new <see cref="NetworkAdapter"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        public NetworkAdapter(ManagementBaseObject entity) : base(entity) { }

        /// <summary>
        /// Gets the network adapter device identifier.
        /// </summary>
        public string DeviceId
        {
            get { return GetProperty<string>(DeviceIdTag); }
        }

        /// <summary>
        /// Gets the network adapter name.
        /// </summary>
        public string Name
        {
            get { return GetProperty<string>(NameTag); }
        }
        /// <summary>
        /// Gets the network adapter description.
        /// </summary>
        public string Description
        {
            get { return GetProperty<string>(DescriptionTag); }
        }
        /// <summary>
        /// Gets the network adapter index.
        /// </summary>
        public long Index
        {
            // The value is unboxed as uint and widened to long, and a null value reads as 0.
            get { return GetProperty<uint>(IndexTag); }
        }
        /// <summary>
        /// Gets the network adapter MAC address.
        /// </summary>
        public string MacAddress
        {
            get { return GetProperty<string>(MacAddressTag); }
        }

        /// <summary>
        /// Gets the network adapter connection identifier.
        /// </summary>
        public string NetConnectionId
        {
            get { return GetProperty<string>(NetConnectionIdTag); }
        }

        /// <summary>
        /// Gets the network adapter status.
        /// </summary>
        public int NetConnectionStatus
        {
            // The value is unboxed as ushort and widened to int. A null status reads as 0, the
            // same as a real status of 0.
            get { return GetProperty<ushort>(NetConnectionStatusTag); }
        }

        /// <summary>
        /// Gets whether the device is enabled.
        /// </summary>
        public bool NetEnabled
        {
            // A null value reads as false, the same as disabled.
            get { return GetProperty<bool>(NetEnabledTag); }
        }

        /// <summary>
        /// Gets whether the device is physical.
        /// </summary>
        public bool PhysicalAdapter
        {
            // A null value reads as false, the same as for NetEnabled.
            get { return GetProperty<bool>(PhysicalAdapterTag); }
        }
        /// <summary>
        /// Gets the network adapter PnP device identifier.
        /// </summary>
        public string PnpDeviceId
        {
            get { return GetProperty<string>(PnpDeviceIdTag); }
        }

        /// <summary>
        /// Gets the WMI namespace.
        /// </summary>
        public override string Namespace
        {
            get { return __Namespace; }
        }

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class
        {
            get { return ClassTag; }
        }
    }
}
