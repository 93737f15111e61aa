using System.Xml.Serialization;
using EvveVex.Integrations.Common.Models.Infrastructure;

namespace EvveVex.SmartDeployment.Templates.ProxmoxGuestOS
{
    /// <summary>
    /// A node of the cluster that gets a storage server VM, as the XML template holds it.
    /// </summary>
    public class HostConfiguration
    {
        /// <summary>
        /// Gets or sets the node id (its name).
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the node name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name of the VM (and its computer name).
        /// </summary>
        public string ComputerName { get; set; }

        /// <summary>
        /// Gets or sets the storage that holds the VM's disk.
        /// </summary>
        public virtual string VMStorage { get; set; }

        /// <summary>
        /// Gets or sets the storage that holds the installation images.
        /// </summary>
        public virtual string ISOStorage { get; set; }
    }

    /// <summary>
    /// A Proxmox node of the cluster with the storages chosen for its VM.
    /// </summary>
    public class ProxmoxHostConfiguration : HostConfiguration
    {
        /// <summary>
        /// Gets or sets the storage that holds the VM's disk.
        /// </summary>
        [XmlIgnore]
        public VMDiskStorageDrive TargetVMStorageDevice { get; set; }

        /// <summary>
        /// Gets or sets the storage that holds the installation images.
        /// </summary>
        [XmlIgnore]
        public ISODiskStorageDrive TargetISOStorageDevice { get; set; }

        /// <summary>
        /// Gets or sets the number of logical CPUs of the node.
        /// </summary>
        public int CpuCount { get; set; }

        /// <summary>
        /// Gets or sets the memory of the node in MB.
        /// </summary>
        public long RamSizeMb { get; set; }

        /// <summary>
        /// Gets or sets the node's address on its management bridge (where its shell is reached).
        /// </summary>
        public string ManagementAddress { get; set; }

        /// <inheritdoc />
        public override string VMStorage { get => TargetVMStorageDevice?.Name; set => TargetVMStorageDevice = value == null ? null : new VMDiskStorageDrive(Id, value); }

        /// <inheritdoc />
        public override string ISOStorage { get => TargetISOStorageDevice?.Name; set => TargetISOStorageDevice = value == null ? null : new ISODiskStorageDrive(Id, value); }
    }

    /// <summary>
    /// A storage of a node, as the cluster query found it.
    /// </summary>
    public class StorageConfiguration
    {
        /// <summary>
        /// Gets or sets the node it belongs to.
        /// </summary>
        public string HypervisorId { get; set; }

        /// <summary>
        /// Gets or sets the storage name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the free space in bytes.
        /// </summary>
        public long AvailableSize { get; set; }

        /// <summary>
        /// Gets or sets the capacity in bytes.
        /// </summary>
        public long TotalSize { get; set; }

        /// <summary>
        /// Gets or sets the used space in bytes.
        /// </summary>
        public long UsedSize { get; set; }
    }

    /// <summary>
    /// An unused disk of a node, as the cluster query found it.
    /// </summary>
    public class DiskConfiguration
    {
        /// <summary>
        /// Gets or sets the node it belongs to.
        /// </summary>
        public string HypervisorId { get; set; }

        /// <summary>
        /// Gets or sets the device path.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the size in bytes.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Gets or sets the /dev/disk/by-id path of the disk.
        /// </summary>
        public string Id_Link { get; set; }
    }

    /// <summary>
    /// A physical network adapter of a node and the bridge it is a port of.
    /// </summary>
    public class PhysicalAdapterConfiguration
    {
        /// <summary>
        /// Gets or sets the node it belongs to.
        /// </summary>
        public string HypervisorId { get; set; }

        /// <summary>
        /// Gets or sets the id of the adapter as the query found it.
        /// </summary>
        public string InventoryId { get; set; }

        /// <summary>
        /// Gets or sets the interface name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the id of the bridge the adapter is a port of (null: none).
        /// </summary>
        public string NetworkBridgeId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the adapter is a port of a bridge.
        /// </summary>
        public bool IsBound { get; set; }
    }
}
