using System.Management;

namespace EvveVex.SmartDeployment.Actions.Internal
{
    /// <summary>
    /// Represents a local <c>Win32_DiskDrive</c> object.
    /// </summary>
    /// <remarks>
    /// https://docs.microsoft.com/en-us/previous-versions/windows/desktop/wmisdk/win32-diskdrive
    /// </remarks>
    public class DiskDrive : LogicalDevice
    {
        /// <summary>
        /// This class lives in root\cimv2 through LogicalDevice.
        /// </summary>
        private const string ClassTag = "win32_diskdrive";

        private const string IndexTag = "index";
        private const string SerialNumberTag = "serialnumber";
        private const string SignatureTag = "signature";

        /// <summary>
        /// Creates a new <see cref="DiskDrive"/> instance.
        /// </summary>
        public DiskDrive() { }
        /// <summary>
        /// Creates a new <see cref="DiskDrive"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        public DiskDrive(ManagementBaseObject entity) : base(entity) { }

        /// <summary>
        /// Gets the disk index.
        /// </summary>
        public long Index
        {
            // The value is widened from uint. DiskPartition.DiskIndex refers to this value for the
            // disk holding a partition.
            get { return GetProperty<uint>(IndexTag); }
        }

        /// <summary>
        /// Gets the disk serial number.
        /// </summary>
        /// <remarks>
        /// Not valid for NVMe disks where Win32_DiskDrive.SerialNumber may be null.
        /// </remarks>
        public string SerialNumber
        {
            // A null serial number comes back as null, not an empty string.
            get { return GetProperty<string>(SerialNumberTag); }
        }

        /// <summary>
        /// Gets the disk signature.
        /// </summary>
        /// <remarks>
        /// Only valid for MBR disks.
        /// </remarks>
        public long Signature
        {
            // A null signature reads as 0, so 0 cannot tell a missing signature from a zero one.
            get { return GetProperty<uint>(SignatureTag); }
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
