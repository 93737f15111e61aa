using System.Collections.Generic;

namespace EvveVex.SmartDeployment.Templates.ProxmoxGuestOS
{
    /// <summary>
    /// The storage pool of the storage server VM on one node (the expert pool section).
    /// </summary>
    public class PoolConfiguration
    {
        public string HostName { get; set; }
        public string SauSize { get; set; }
        public int MaxTier { get; set; }
        public List<PoolStorageDeviceItem> StorageDevices { get; set; } = new List<PoolStorageDeviceItem>();
    }

    /// <summary>
    /// A disk of the node offered to the pool.
    /// </summary>
    public class PoolStorageDeviceItem
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string Capacity { get; set; }
        public string SerialId { get; set; }
        public double ActualCapacity { get; set; }
        public int Tier { get; set; }
        public int MaxTier { get; set; }
        public bool IsSelected { get; set; }
    }
}
