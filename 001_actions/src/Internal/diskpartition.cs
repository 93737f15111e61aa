using System.Management;

namespace EvveVex.SmartDeployment.Actions.Internal
{
    /// <summary>
    /// Represents a local <c>Win32_DiskPartition</c> object.
    /// </summary>
    /// <remarks>
    /// https://docs.microsoft.com/en-us/previous-versions/windows/desktop/wmisdk/win32-diskpartition
    /// </remarks>
    public class DiskPartition : LogicalDevice
    {
        private const string ClassTag = "win32_diskpartition";

        /// <summary>
        /// DiskIndex matches DiskDrive.Index of the disk holding the partition. Both unsigned
        /// values are widened to long, and a null value reads as 0.
        /// </summary>
        private const string IndexTag = "index";
        private const string DiskIndexTag = "diskindex";

        /// <summary>
        /// Creates a new <see cref="DiskPartition"/> instance.
        /// </summary>
        public DiskPartition() { }
        /// <summary>
        /// Creates a new <see cref="DiskPartition"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        public DiskPartition(ManagementBaseObject entity) : base(entity) { }

        /// <summary>
        /// Gets the partition index.
        /// </summary>
        public long Index
        {
            get { return GetProperty<uint>(IndexTag); }
        }

        /// <summary>
        /// Gets the partition disk index.
        /// </summary>
        public long DiskIndex
        {
            get { return GetProperty<uint>(DiskIndexTag); }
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
