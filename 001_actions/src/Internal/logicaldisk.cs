using System.Management;

namespace EvveVex.SmartDeployment.Actions.Internal
{
    /// <summary>
    /// Represents a local <c>Win32_LogicalDisk</c> object.
    /// </summary>
    /// <remarks>
    /// https://docs.microsoft.com/en-us/previous-versions/windows/desktop/wmisdk/win32-logicaldisk
    /// </remarks>
    public class LogicalDisk : LogicalDevice
    {
        /// <summary>
        /// DeviceId, Name and Description come from LogicalDevice. The link to partitions goes
        /// through LogicalDiskToPartition.
        /// </summary>
        private const string ClassTag = "win32_logicaldisk";

        private const string VolumeNameTag = "volumename";
        private const string VolumeSerialNumberTag = "volumeserialnumber";

        /// <summary>
        /// Creates a new <see cref="LogicalDisk"/> instance.
        /// </summary>
        public LogicalDisk() { }
        /// <summary>
        /// Creates a new <see cref="LogicalDisk"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        public LogicalDisk(ManagementBaseObject entity) : base(entity) { }

        /// <summary>
        /// Gets the disk volume name.
        /// </summary>
        public string VolumeName
        {
            get { return GetProperty<string>(VolumeNameTag); }
        }

        /// <summary>
        /// Gets the disk volume serial number.
        /// </summary>
        public string VolumeSerialNumber
        {
            // The serial number is kept as the string WMI supplies, with no numeric conversion,
            // and null stays null.
            get { return GetProperty<string>(VolumeSerialNumberTag); }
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
