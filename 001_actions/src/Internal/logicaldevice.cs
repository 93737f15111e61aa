using System.Management;

namespace EvveVex.SmartDeployment.Actions.Internal
{
    /// <summary>
    /// Represents the base class for Win32 objects deriving from Win32_LogicalDevice.
    /// </summary>
    public abstract class LogicalDevice : InternalEntity
    {
        /// <summary>
        /// Base for root\cimv2 device classes, whose subclasses only need to supply Class.
        /// </summary>
        private const string __Namespace = @"root\cimv2";

        /// <summary>
        /// These properties are common to Win32_LogicalDevice classes. Each getter throws
        /// KeyNotFoundException if the instance lacks the property and returns null for a null
        /// value.
        /// </summary>
        private const string DeviceIdTag = "deviceid";
        private const string NameTag = "name";
        private const string DescriptionTag = "description";
        private const string PnpDeviceIdTag = "pnpdeviceid";

        /// <summary>
        /// Creates a new <see cref="LogicalDevice"/> instance.
        /// </summary>
        protected LogicalDevice() { }
        /// <summary>
        /// Creates a new <see cref="LogicalDevice"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        protected LogicalDevice(ManagementBaseObject entity) : base(entity) { }

        /// <summary>
        /// Gets the device identifier.
        /// </summary>
        public virtual string DeviceId
        {
            get { return GetProperty<string>(DeviceIdTag); }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public virtual string Name
        {
            get { return GetProperty<string>(NameTag); }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public virtual string Description
        {
            get { return GetProperty<string>(DescriptionTag); }
        }

        /// <summary>
        /// Gets the PnP device identifier.
        /// </summary>
        public virtual string PnpDeviceId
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
    }
}
