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
        public string HypervisorId { get; set; }
        public string Name { get; set; }
        public long AvailableSize { get; set; }
        public long TotalSize { get; set; }
        public long UsedSize { get; set; }
    }

    /// <summary>
    /// An unused disk of a node, as the cluster query found it.
    /// </summary>
    public class DiskConfiguration
    {
        public string HypervisorId { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        public string Id_Link { get; set; }
    }

    /// <summary>
    /// A physical network adapter of a node and the bridge it is a port of.
    /// </summary>
    public class PhysicalAdapterConfiguration
    {
        public string HypervisorId { get; set; }
        public string InventoryId { get; set; }
        public string Name { get; set; }
        public string NetworkBridgeId { get; set; }
        public bool IsBound { get; set; }
    }
}
