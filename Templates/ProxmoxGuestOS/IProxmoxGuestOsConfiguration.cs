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

        StorableConnectionData ClusterConnection { get; set; }
        ProxmoxHostConfiguration[] Hypervisors { get; set; }
        StorageConfiguration[] VMStorages { get; set; }
        StorageConfiguration[] ISOStorages { get; set; }
        DiskConfiguration[] AvailableDisks { get; set; }
        PhysicalAdapterConfiguration[] PhysicalAdapters { get; set; }

        #endregion

        #region Networks

        NetworkBridgeConfiguration[] NetworkBridges { get; set; }
        NetworkConfiguration[] Networks { get; set; }
        NetworkBinding[] NetworkBindings { get; set; }
        CustomPortConfiguration[] CustomPorts { get; set; }

        #endregion

        #region Virtual machines

        int CpuCount { get; set; }
        string CpuProcessor { get; set; }
        int RamSizeMb { get; set; }
        ulong DiskMaxSizeBytes { get; set; }
        int PreferredCpuCount { get; set; }
        int PreferredRamSize { get; set; }
        int PreferredDiskSize { get; set; }
        int VmSockets { get; set; }
        int VmMemoryBalloon { get; set; }
        string VmBIOS { get; set; }
        string ScsiHardware { get; set; }
        string NetworkModel { get; set; }
        string VirtualMachineAgent { get; set; }
        string VmHardwareModel { get; set; }
        string VmArchitecture { get; set; }
        string OStype { get; set; }
        string TimeZoneId { get; set; }
        string LanguagePackTag { get; set; }
        string AdministratorName { get; set; }
        SecureString AdministratorPassword { get; set; }
        string LicenseKey { get; set; }
        string Prefix { get; set; }
        KnownWindowsVersion WindowsVersion { get; set; }
        string SysprepIsoPath { get; set; }
        string SysprepImageName { get; set; }

        #endregion

        #region Storage server

        SecureString DcsAdminPassword { get; set; }
        bool AutoCreatePool { get; set; }
        PoolConfiguration[] PoolSettings { get; set; }
        int MirrorBandwidthWeight { get; set; }
        int TargetBandwidthWeight { get; set; }
        bool PinVmInitiatorIqn { get; set; }
        bool PinHostInitiatorIqn { get; set; }
        string PluginInstallerPath { get; set; }

        #endregion

        #region Deployment

        int TimeoutInMinutes { get; set; }
        string LogFolder { get; set; }
        bool SkipNslookupValidation { get; set; }
        string XmlConfigurationPath { get; set; }
        bool LoadExpertPoolConfigEnabled { get; set; }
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
