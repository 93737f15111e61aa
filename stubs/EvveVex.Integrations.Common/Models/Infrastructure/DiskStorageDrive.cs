// Stand-in for EvveVex.Integrations.Common.Models.Infrastructure.VMDiskStorageDrive and ISODiskStorageDrive (maker's shared library).
namespace EvveVex.Integrations.Common.Models.Infrastructure
{
    /// <summary>
    /// A storage of a hypervisor host, with its sizes in bytes.
    /// </summary>
    public abstract class DiskStorageDrive
    {
        /// <summary>
        /// Creates the storage <paramref name="name"/> of the host <paramref name="hypervisorId"/>.
        /// </summary>
        protected DiskStorageDrive(string hypervisorId, string name)
        {
            HypervisorId = hypervisorId;
            Name = name;
        }

        /// <summary>
        /// Gets the host the storage belongs to.
        /// </summary>
        public string HypervisorId { get; }

        /// <summary>
        /// Gets or sets the storage name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the free space.
        /// </summary>
        public long AvailableSize { get; set; }

        /// <summary>
        /// Gets or sets the capacity.
        /// </summary>
        public long TotalSize { get; set; }

        /// <summary>
        /// Gets or sets the used space.
        /// </summary>
        public long UsedSize { get; set; }
    }

    /// <summary>
    /// A storage that holds virtual machine disks.
    /// </summary>
    public class VMDiskStorageDrive : DiskStorageDrive
    {
        /// <summary>
        /// Creates the VM disk storage <paramref name="name"/> of the host <paramref name="hypervisorId"/>.
        /// </summary>
        public VMDiskStorageDrive(string hypervisorId, string name) : base(hypervisorId, name)
        {
        }
    }

    /// <summary>
    /// A storage that holds ISO images.
    /// </summary>
    public class ISODiskStorageDrive : DiskStorageDrive
    {
        /// <summary>
        /// Creates the ISO image storage <paramref name="name"/> of the host <paramref name="hypervisorId"/>.
        /// </summary>
        public ISODiskStorageDrive(string hypervisorId, string name) : base(hypervisorId, name)
        {
        }
    }
}
