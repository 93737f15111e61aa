using System.Collections.Generic;

namespace EvveVex.SmartDeployment.Templates.ProxmoxGuestOS
{
    /// <summary>
    /// The storage pool of the storage server VM on one node (the expert pool section).
    /// </summary>
    public class PoolConfiguration
    {
        /// <summary>
        /// Gets or sets the id of the node whose VM the pool belongs to.
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        /// Gets or sets the storage allocation unit in MB.
        /// </summary>
        public string SauSize { get; set; }

        /// <summary>
        /// Gets or sets the highest tier.
        /// </summary>
        public int MaxTier { get; set; }

        /// <summary>
        /// Gets or sets the disks of the node offered to the pool.
        /// </summary>
        public List<PoolStorageDeviceItem> StorageDevices { get; set; } = new List<PoolStorageDeviceItem>();
    }

    /// <summary>
    /// A disk of the node offered to the pool.
    /// </summary>
    public class PoolStorageDeviceItem
    {
        /// <summary>
        /// Gets or sets the device path.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the /dev/disk/by-id path of the disk.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the size as the wizard shows it.
        /// </summary>
        public string Capacity { get; set; }

        /// <summary>
        /// Gets or sets the SCSI serial the disk gets in the VM.
        /// </summary>
        public string SerialId { get; set; }

        /// <summary>
        /// Gets or sets the size of the disk as a number (the wizard sums those of the chosen disks).
        /// </summary>
        public double ActualCapacity { get; set; }

        /// <summary>
        /// Gets or sets the tier of the disk in the pool.
        /// </summary>
        public int Tier { get; set; }

        /// <summary>
        /// Gets or sets the highest tier.
        /// </summary>
        public int MaxTier { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the disk goes into the pool.
        /// </summary>
        public bool IsSelected { get; set; }
    }
}
