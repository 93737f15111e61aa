using System.Security;
using EvveVex.SmartDeployment.Actions.GuestOs;
using EvveVex.SmartDeployment.Engine.Common.Validation;
using EvveVex.SmartDeployment.Templates.Config;

namespace EvveVex.SmartDeployment.Templates.ProxmoxGuestOS
{
    /// <summary>
    /// The configuration of a Proxmox guest OS deployment: the cluster, what the query found on it, and the storage
    /// server VMs to deploy (hosts and storages, networks and bridges, VM settings, storage pool).
    /// </summary>
    public interface IProxmoxGuestOsConfiguration : IWithValidation
    {
        #region Cluster and inventory

        /// <summary>
        /// Gets or sets the address and account of the Proxmox cluster.
        /// </summary>
        StorableConnectionData ClusterConnection { get; set; }

        /// <summary>
        /// Gets or sets the nodes that get a storage server VM, with the storages chosen for it.
        /// </summary>
        ProxmoxHostConfiguration[] Hypervisors { get; set; }

        /// <summary>
        /// Gets or sets the storages of the nodes that hold VM disks, as the query found them.
        /// </summary>
        StorageConfiguration[] VMStorages { get; set; }

        /// <summary>
        /// Gets or sets the storages of the nodes that hold ISO images, as the query found them.
        /// </summary>
        StorageConfiguration[] ISOStorages { get; set; }

        /// <summary>
        /// Gets or sets the unused disks of the nodes, as the query found them.
        /// </summary>
        DiskConfiguration[] AvailableDisks { get; set; }

        /// <summary>
        /// Gets or sets the physical network adapters of the nodes and the bridges they are ports of.
        /// </summary>
        PhysicalAdapterConfiguration[] PhysicalAdapters { get; set; }

        #endregion

        #region Networks

        /// <summary>
        /// Gets or sets the bridges of the nodes: those found and those the deployment creates.
        /// </summary>
        NetworkBridgeConfiguration[] NetworkBridges { get; set; }

        /// <summary>
        /// Gets or sets the networks of the VMs.
        /// </summary>
        NetworkConfiguration[] Networks { get; set; }

        /// <summary>
        /// Gets or sets the bridge each network is bound to on each node.
        /// </summary>
        NetworkBinding[] NetworkBindings { get; set; }

        /// <summary>
        /// Gets or sets the expert settings of each network on each node's VM.
        /// </summary>
        CustomPortConfiguration[] CustomPorts { get; set; }

        #endregion

        #region Virtual machines

        /// <summary>
        /// Gets or sets the number of CPUs of each VM.
        /// </summary>
        int CpuCount { get; set; }

        /// <summary>
        /// Gets or sets the CPU type of each VM.
        /// </summary>
        string CpuProcessor { get; set; }

        /// <summary>
        /// Gets or sets the memory of each VM in MB.
        /// </summary>
        int RamSizeMb { get; set; }

        /// <summary>
        /// Gets or sets the size of each VM's system disk in bytes.
        /// </summary>
        ulong DiskMaxSizeBytes { get; set; }

        /// <summary>
        /// Gets or sets the number of CPUs the wizard proposes.
        /// </summary>
        int PreferredCpuCount { get; set; }

        /// <summary>
        /// Gets or sets the memory the wizard proposes, in GB.
        /// </summary>
        int PreferredRamSize { get; set; }

        /// <summary>
        /// Gets or sets the system disk size the wizard proposes, in GB.
        /// </summary>
        int PreferredDiskSize { get; set; }

        /// <summary>
        /// Gets or sets the number of CPU sockets of each VM.
        /// </summary>
        int VmSockets { get; set; }

        /// <summary>
        /// Gets or sets the memory balloon of each VM in MB (0: none).
        /// </summary>
        int VmMemoryBalloon { get; set; }

        /// <summary>
        /// Gets or sets the firmware of each VM (seabios or ovmf).
        /// </summary>
        string VmBIOS { get; set; }

        /// <summary>
        /// Gets or sets the SCSI controller type of each VM.
        /// </summary>
        string ScsiHardware { get; set; }

        /// <summary>
        /// Gets or sets the network adapter model of each VM.
        /// </summary>
        string NetworkModel { get; set; }

        /// <summary>
        /// Gets or sets the QEMU guest agent setting of each VM.
        /// </summary>
        string VirtualMachineAgent { get; set; }

        /// <summary>
        /// Gets or sets the machine type of each VM.
        /// </summary>
        string VmHardwareModel { get; set; }

        /// <summary>
        /// Gets or sets the CPU architecture of each VM.
        /// </summary>
        string VmArchitecture { get; set; }

        /// <summary>
        /// Gets or sets the guest OS type of each VM.
        /// </summary>
        string OStype { get; set; }

        /// <summary>
        /// Gets or sets the time zone of the VMs.
        /// </summary>
        string TimeZoneId { get; set; }

        /// <summary>
        /// Gets or sets the language of the VMs' Windows.
        /// </summary>
        string LanguagePackTag { get; set; }

        /// <summary>
        /// Gets or sets the name of the VMs' administrator account.
        /// </summary>
        string AdministratorName { get; set; }

        /// <summary>
        /// Gets or sets the password of the VMs' administrator account.
        /// </summary>
        SecureString AdministratorPassword { get; set; }

        /// <summary>
        /// Gets or sets the Windows licence key of the VMs (empty: none).
        /// </summary>
        string LicenseKey { get; set; }

        /// <summary>
        /// Gets or sets the prefix of the default VM names.
        /// </summary>
        string Prefix { get; set; }

        /// <summary>
        /// Gets or sets the Windows Server version of the installation image.
        /// </summary>
        KnownWindowsVersion WindowsVersion { get; set; }

        /// <summary>
        /// Gets or sets the path of the Windows Server installation image.
        /// </summary>
        string SysprepIsoPath { get; set; }

        /// <summary>
        /// Gets or sets the name of the image to install from the installation image.
        /// </summary>
        string SysprepImageName { get; set; }

        #endregion

        #region Storage server

        /// <summary>
        /// Gets or sets the password of the storage server's administrator account.
        /// </summary>
        SecureString DcsAdminPassword { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether each storage server gets a pool.
        /// </summary>
        bool AutoCreatePool { get; set; }

        /// <summary>
        /// Gets or sets the expert pool section: each node's pool disks and tiers (null: every unused disk).
        /// </summary>
        PoolConfiguration[] PoolSettings { get; set; }

        /// <summary>
        /// Gets or sets the bandwidth weight of the mirror ports.
        /// </summary>
        int MirrorBandwidthWeight { get; set; }

        /// <summary>
        /// Gets or sets the bandwidth weight of the target ports.
        /// </summary>
        int TargetBandwidthWeight { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the storage servers' target ports get fixed initiator names.
        /// </summary>
        bool PinVmInitiatorIqn { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the nodes' initiators get fixed names.
        /// </summary>
        bool PinHostInitiatorIqn { get; set; }

        /// <summary>
        /// Gets or sets the path of the storage plugin package installed on the nodes.
        /// </summary>
        string PluginInstallerPath { get; set; }

        #endregion

        #region Deployment

        /// <summary>
        /// Gets or sets the longest wait for a node task or a storage server, in minutes.
        /// </summary>
        int TimeoutInMinutes { get; set; }

        /// <summary>
        /// Gets or sets the folder of the deployment logs.
        /// </summary>
        string LogFolder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether BuildWorkflow skips the DNS lookup of the VM names.
        /// </summary>
        bool SkipNslookupValidation { get; set; }

        /// <summary>
        /// Gets or sets the XML template to load.
        /// </summary>
        string XmlConfigurationPath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the XML template's expert pool section is loaded.
        /// </summary>
        bool LoadExpertPoolConfigEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user was asked about the expert pool section.
        /// </summary>
        bool ExpertPoolConfigPopupShown { get; set; }

        /// <summary>
        /// Writes the configuration to an XML template.
        /// </summary>
        /// <param name="path">The file to write</param>
        /// <param name="saveExtendedPoolSection">Whether to write the expert pool section</param>
        void SaveToXmlTemplate(string path, bool saveExtendedPoolSection);

        #endregion
    }

    /// <summary>
    /// The configuration of a deployment of new storage server VMs.
    /// </summary>
    public interface IProxmoxGuestOsDeploymentConfiguration : IProxmoxGuestOsConfiguration
    {
        /// <summary>
        /// Gets or sets the account that manages the pool (empty: the storage server's administrator).
        /// </summary>
        string PoolManagementUsername { get; set; }
    }
}
