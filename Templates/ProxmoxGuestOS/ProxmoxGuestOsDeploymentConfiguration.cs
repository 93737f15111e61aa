using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security;
using System.Text;
using System.Xml.Serialization;
using EvveVex.Integrations.Common.Core;
using EvveVex.SmartDeployment.Actions.GuestOs;
using EvveVex.SmartDeployment.Engine.Common;
using EvveVex.SmartDeployment.Engine.Common.Helpers;
using EvveVex.SmartDeployment.Engine.Common.Validation;
using EvveVex.SmartDeployment.Engine.Model.Config;
using EvveVex.SmartDeployment.Templates.Config;
using EvveVex.SmartDeployment.Templates.Helpers;
using EvveVex.SmartDeployment.Templates.ProxmoxGuestOS.XmlTemplate;

namespace EvveVex.SmartDeployment.Templates.ProxmoxGuestOS
{
    /// <summary>
    /// The configuration of the Proxmox guest OS deployment template. It is stored with the template: values by
    /// name, passwords protected, lists as XML.
    /// </summary>
    public class ProxmoxGuestOsDeploymentConfiguration : ConfigurationBase, IProxmoxGuestOsDeploymentConfiguration
    {
        #region Validation names

        public const string HypervisorsTag = "Hypervisors";
        public const string AvailableStorageTag = "AvailableStorage";
        public const string NetworkSettingsTag = "NetworkSettingsTag";
        public const string PoolSettingsTag = "PoolSettingsTag";

        #endregion

        #region Properties

        public StorableConnectionData ClusterConnection { get; set; }
        public ProxmoxHostConfiguration[] Hypervisors { get; set; } = new ProxmoxHostConfiguration[0];
        public StorageConfiguration[] VMStorages { get; set; } = new StorageConfiguration[0];
        public StorageConfiguration[] ISOStorages { get; set; } = new StorageConfiguration[0];
        public DiskConfiguration[] AvailableDisks { get; set; } = new DiskConfiguration[0];
        public PhysicalAdapterConfiguration[] PhysicalAdapters { get; set; } = new PhysicalAdapterConfiguration[0];
        public NetworkBridgeConfiguration[] NetworkBridges { get; set; } = new NetworkBridgeConfiguration[0];
        public NetworkConfiguration[] Networks { get; set; } = new NetworkConfiguration[0];
        public NetworkBinding[] NetworkBindings { get; set; } = new NetworkBinding[0];
        public CustomPortConfiguration[] CustomPorts { get; set; } = new CustomPortConfiguration[0];
        public int CpuCount { get; set; }
        public string CpuProcessor { get; set; }
        public int RamSizeMb { get; set; }
        public ulong DiskMaxSizeBytes { get; set; }
        public int PreferredCpuCount { get; set; }
        public int PreferredRamSize { get; set; }
        public int PreferredDiskSize { get; set; }
        public int VmSockets { get; set; }
        public int VmMemoryBalloon { get; set; }
        public string VmBIOS { get; set; }
        public string ScsiHardware { get; set; }
        public string NetworkModel { get; set; }
        public string VirtualMachineAgent { get; set; }
        public string VmHardwareModel { get; set; }
        public string VmArchitecture { get; set; }
        public string OStype { get; set; }
        public string TimeZoneId { get; set; }
        public string LanguagePackTag { get; set; }
        public string AdministratorName { get; set; }
        public SecureString AdministratorPassword { get; set; }
        public string LicenseKey { get; set; }
        public string Prefix { get; set; }
        public KnownWindowsVersion WindowsVersion { get; set; }
        public string SysprepIsoPath { get; set; }
        public string SysprepImageName { get; set; }
        public SecureString DcsAdminPassword { get; set; }
        public bool AutoCreatePool { get; set; }
        public PoolConfiguration[] PoolSettings { get; set; }
        public int MirrorBandwidthWeight { get; set; }
        public int TargetBandwidthWeight { get; set; }
        public bool PinVmInitiatorIqn { get; set; }
        public bool PinHostInitiatorIqn { get; set; }
        public string PluginInstallerPath { get; set; }
        public int TimeoutInMinutes { get; set; }
        public string LogFolder { get; set; }
        public bool SkipNslookupValidation { get; set; }
        public string XmlConfigurationPath { get; set; }
        public bool LoadExpertPoolConfigEnabled { get; set; }
        public bool ExpertPoolConfigPopupShown { get; set; }
        public string PoolManagementUsername { get; set; }

        #endregion

        #region Storage

        private static readonly PropertyInfo[] StoredProperties = typeof(ProxmoxGuestOsDeploymentConfiguration)
            .GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite).ToArray();

        private static readonly SecretStore Secrets = new SecretStore();

        /// <summary>
        /// Serializes this object to a memory structure.
        /// </summary>
        /// <param name="storage">The memory structure to write to</param>
        public override void Store(StringBuilder storage)
        {
            base.Store(storage);
            foreach (var property in StoredProperties)
            {
                var value = property.GetValue(this);
                if (value == null)
                    continue;
                if (value is SecureString secure)
                    Secrets.SecureStoreString(storage, property.Name, secure.ToUnsecureString());
                else if (value is StorableConnectionData connection)
                    StoreInnerObject(storage, property.Name, connection);
                else if (property.PropertyType.IsArray)
                    StoreInnerString(storage, property.Name, ToXml(property.PropertyType, value));
                else
                    StoreString(storage, property.Name, value.ToString());
            }
        }

        /// <summary>
        /// Restores a serialized value.
        /// </summary>
        /// <param name="name">The value identifier</param>
        /// <param name="value">The serialized value</param>
        /// <returns>True if <paramref name="name"/> was set, false if not</returns>
        public override bool Restore(string name, string value)
        {
            var property = StoredProperties.FirstOrDefault(p => p.Name == name);
            if (property == null)
                return base.Restore(name, value);

            var type = property.PropertyType;
            object restored;
            if (type == typeof(SecureString))
                restored = Secrets.SecureRestoreString(value).ToSecureString();
            else if (type == typeof(StorableConnectionData))
                restored = RestoreInnerObject<StorableConnectionData>(value);
            else if (type.IsArray)
                restored = FromXml(type, RestoreInnerString(value));
            else if (type.IsEnum)
                restored = Enum.Parse(type, RestoreString(value));
            else
                restored = Convert.ChangeType(RestoreString(value), type, System.Globalization.CultureInfo.InvariantCulture);

            property.SetValue(this, restored);
            return true;
        }

        private static string ToXml(Type type, object value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(type).Serialize(writer, value);
                return writer.ToString();
            }
        }

        private static object FromXml(Type type, string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return new XmlSerializer(type).Deserialize(reader);
            }
        }

        /// <summary>
        /// Stores the passwords protected.
        /// </summary>
        private class SecretStore : SecureStorableObject
        {
        }

        #endregion

        #region XML template

        /// <summary>
        /// Writes the configuration to an XML template.
        /// </summary>
        /// <param name="path">The file to write</param>
        /// <param name="saveExtendedPoolSection">Whether to write the expert pool section</param>
        public void SaveToXmlTemplate(string path, bool saveExtendedPoolSection)
        {
            XmlTemplateReader<ProxmoxXmlConfigurationTemplate>.SerializeXmlTemplate(ToXmlTemplate(saveExtendedPoolSection), path);
        }

        /// <summary>
        /// Returns the XML template of this configuration.
        /// </summary>
        /// <param name="withPoolSection">Whether to include the expert pool section</param>
        private ProxmoxXmlConfigurationTemplate ToXmlTemplate(bool withPoolSection)
        {
            return new ProxmoxXmlConfigurationTemplate
            {
                Scenario = ProxmoxGuestOsConfigurationScenario.Deploy,
                ClusterAddress = ClusterConnection?.Host,
                Hypervisors = Hypervisors.Select(h => new HostConfiguration
                {
                    Id = h.Id,
                    Name = h.Name,
                    ComputerName = h.ComputerName,
                    VMStorage = h.VMStorage,
                    ISOStorage = h.ISOStorage
                }).ToArray(),
                CpuCount = CpuCount,
                RamSizeMb = RamSizeMb,
                DiskMaxSizeBytes = DiskMaxSizeBytes,
                TimeZoneId = TimeZoneId,
                LanguagePackTag = LanguagePackTag,
                AutoCreatePool = AutoCreatePool,
                NetworkBridges = NetworkBridges,
                Networks = Networks,
                NetworkBindings = NetworkBindings,
                CustomPorts = CustomPorts,
                PhysicalAdapters = PhysicalAdapters,
                PoolSettings = withPoolSection ? PoolSettings : null
            };
        }

        #endregion

        #region Validation

        /// <summary>
        /// Checks the configuration against the queried cluster. Each result is named after the wizard section
        /// (or the member) it belongs to.
        /// </summary>
        /// <returns>The problems found</returns>
        public IEnumerable<ValidationResult> Validate()
        {
            var results = new List<ValidationResult>();
            ValidateHosts(results);
            ValidateVirtualMachines(results);
            ValidateNetworks(results);
            ValidatePool(results);
            return results;
        }

        private void ValidateHosts(List<ValidationResult> results)
        {
            if (Hypervisors == null || Hypervisors.Length == 0)
            {
                results.Add(new ValidationResult(HypervisorsTag, "No Proxmox node is chosen for a storage server VM."));
                return;
            }

            foreach (var host in Hypervisors)
            {
                if (host.TargetVMStorageDevice == null || host.TargetISOStorageDevice == null)
                {
                    results.Add(new ValidationResult(HypervisorsTag, $"Node {host.Name}: choose a storage for the VM's disk and a storage for the installation images."));
                    continue;
                }

                var vmStorage = FindStorage(VMStorages, host, host.TargetVMStorageDevice.Name);
                if (vmStorage == null)
                    results.Add(new ValidationResult(AvailableStorageTag, $"Node {host.Name}: the storage {host.TargetVMStorageDevice.Name} does not hold VM disks."));
                else if ((ulong)Math.Max(0, vmStorage.AvailableSize) < DiskMaxSizeBytes)
                    results.Add(new ValidationResult(AvailableStorageTag, $"Node {host.Name}: the storage {vmStorage.Name} has {vmStorage.AvailableSize} bytes free; the VM's disk needs {DiskMaxSizeBytes}."));

                var isoStorage = FindStorage(ISOStorages, host, host.TargetISOStorageDevice.Name);
                var imageSize = !string.IsNullOrEmpty(SysprepIsoPath) && File.Exists(SysprepIsoPath) ? new FileInfo(SysprepIsoPath).Length : 0;
                if (isoStorage == null)
                    results.Add(new ValidationResult(AvailableStorageTag, $"Node {host.Name}: the storage {host.TargetISOStorageDevice.Name} does not hold ISO images."));
                else if (isoStorage.AvailableSize < imageSize)
                    results.Add(new ValidationResult(AvailableStorageTag, $"Node {host.Name}: the storage {isoStorage.Name} has {isoStorage.AvailableSize} bytes free; the installation image needs {imageSize}."));
            }
        }

        private static StorageConfiguration FindStorage(IEnumerable<StorageConfiguration> storages, HostConfiguration host, string name)
        {
            return storages?.FirstOrDefault(s => string.Equals(s.HypervisorId, host.Id, StringComparison.OrdinalIgnoreCase) && s.Name == name);
        }

        private void ValidateVirtualMachines(List<ValidationResult> results)
        {
            var hosts = Hypervisors ?? new ProxmoxHostConfiguration[0];

            if (CpuCount < 1)
                results.Add(new ValidationResult(nameof(CpuCount), "The VM needs at least one CPU."));
            foreach (var host in hosts.Where(h => h.CpuCount > 0 && CpuCount > h.CpuCount))
                results.Add(new ValidationResult(nameof(CpuCount), $"Node {host.Name} has {host.CpuCount} CPUs; the VM is set to {CpuCount}."));

            if (RamSizeMb < 1024)
                results.Add(new ValidationResult(nameof(RamSizeMb), "The VM needs at least 1 GB of memory."));
            foreach (var host in hosts.Where(h => h.RamSizeMb > 0 && RamSizeMb > h.RamSizeMb))
                results.Add(new ValidationResult(nameof(RamSizeMb), $"Node {host.Name} has {host.RamSizeMb} MB of memory; the VM is set to {RamSizeMb} MB."));

            if (DiskMaxSizeBytes == 0)
                results.Add(new ValidationResult(nameof(DiskMaxSizeBytes), "The VM's disk size is not set."));

            if (string.IsNullOrEmpty(TimeZoneId))
                results.Add(new ValidationResult(nameof(TimeZoneId), "The VM's time zone is not set."));

            if (!LanguagePack.SupportedPacks.Any(p => p.LanguageTag == LanguagePackTag))
                results.Add(new ValidationResult(nameof(LanguagePackTag), $"The language pack '{LanguagePackTag}' is not supported."));

            if (!Validator.CheckPassword(AdministratorPassword?.ToUnsecureString(), out var message))
                results.Add(new ValidationResult(nameof(AdministratorPassword), "VM administrator password: " + message));

            if (!Validator.CheckPassword(DcsAdminPassword?.ToUnsecureString(), out message))
                results.Add(new ValidationResult(nameof(DcsAdminPassword), "Storage server administrator password: " + message));

            if (AutoCreatePool)
            {
                foreach (var host in hosts.Where(h => !(AvailableDisks ?? new DiskConfiguration[0]).Any(d => string.Equals(d.HypervisorId, h.Id, StringComparison.OrdinalIgnoreCase))))
                    results.Add(new ValidationResult(nameof(AutoCreatePool), $"Node {host.Name} has no unused disk for the storage pool."));
            }

            foreach (var host in hosts)
            {
                if (!IsComputerName(host.ComputerName))
                    results.Add(new ValidationResult("ComputerName", $"Node {host.Name}: '{host.ComputerName}' is not a valid VM name (1 to 15 letters, digits or hyphens, not only digits)."));
            }

            foreach (var name in hosts.Where(h => !string.IsNullOrEmpty(h.ComputerName)).GroupBy(h => h.ComputerName, StringComparer.OrdinalIgnoreCase).Where(g => g.Count() > 1))
                results.Add(new ValidationResult("ComputerName", $"The VM name '{name.Key}' is used more than once."));
        }

        private static bool IsComputerName(string name)
        {
            return !string.IsNullOrEmpty(name) && name.Length <= 15 && name.All(c => char.IsAsciiLetterOrDigit(c) || c == '-')
                   && !name.All(char.IsDigit) && !name.StartsWith("-");
        }

        private void ValidateNetworks(List<ValidationResult> results)
        {
            var networks = Networks ?? new NetworkConfiguration[0];

            if (networks.Count(n => n.NetworkType == NetworkType.Management) != 1)
                results.Add(new ValidationResult(NetworkSettingsTag, "Exactly one network must be the management network."));

            foreach (var name in networks.GroupBy(n => n.Name, StringComparer.OrdinalIgnoreCase).Where(g => g.Count() > 1))
                results.Add(new ValidationResult(NetworkSettingsTag, $"The network name '{name.Key}' is used more than once."));

            foreach (var network in networks.Where(n => n.Network != null && (n.Cidr < 1 || n.Cidr > 32)))
                results.Add(new ValidationResult(NetworkSettingsTag, $"Network {network.Name}: the prefix length {network.Cidr} is not valid."));

            foreach (var host in Hypervisors ?? new ProxmoxHostConfiguration[0])
            {
                var bridges = (NetworkBridges ?? new NetworkBridgeConfiguration[0]).Where(b => string.Equals(b.HypervisorId, host.Id, StringComparison.OrdinalIgnoreCase)).ToArray();

                foreach (var network in networks)
                {
                    var binding = (NetworkBindings ?? new NetworkBinding[0]).FirstOrDefault(b => string.Equals(b.HypervisorId, host.Id, StringComparison.OrdinalIgnoreCase)
                                                                                        && string.Equals(b.NetworkName, network.Name, StringComparison.OrdinalIgnoreCase));
                    if (binding?.NetworkBridgeId == null || !bridges.Any(b => string.Equals(b.Id, binding.NetworkBridgeId, StringComparison.OrdinalIgnoreCase)))
                    {
                        results.Add(new ValidationResult(NetworkSettingsTag, $"Node {host.Name}: the network {network.Name} is not bound to a bridge."));
                        continue;
                    }

                    var port = CustomPorts?.FirstOrDefault(p => p.UseExpertMode && string.Equals(p.HypervisorId, host.Id, StringComparison.OrdinalIgnoreCase)
                                                               && string.Equals(p.NetworkName, network.Name, StringComparison.OrdinalIgnoreCase));
                    if (port?.IpAddress != null && network.Network != null && network.Cidr <= 32 && !InNetwork(port.IpAddress, network))
                        results.Add(new ValidationResult(NetworkSettingsTag, $"Node {host.Name}: the address {port.IpAddress} is not in the network {network.Name}."));
                }

                foreach (var name in bridges.GroupBy(b => b.Name, StringComparer.OrdinalIgnoreCase).Where(g => g.Count() > 1))
                    results.Add(new ValidationResult(NetworkSettingsTag, $"Node {host.Name}: the bridge name '{name.Key}' is used more than once."));
            }
        }

        /// <summary>
        /// Returns whether <paramref name="address"/> lies in <paramref name="network"/>.
        /// </summary>
        private static bool InNetwork(IPAddress address, NetworkConfiguration network)
        {
            var a = address.GetAddressBytes();
            var n = network.Network.GetAddressBytes();
            var m = network.Netmask.GetAddressBytes();
            return a.Length == 4 && Enumerable.Range(0, 4).All(i => (a[i] & m[i]) == (n[i] & m[i]));
        }

        private void ValidatePool(List<ValidationResult> results)
        {
            if (!AutoCreatePool || PoolSettings == null)
                return;

            foreach (var pool in PoolSettings.Where(p => (Hypervisors ?? new ProxmoxHostConfiguration[0]).Any(h => string.Equals(h.Id, p.HostName, StringComparison.OrdinalIgnoreCase))))
            {
                var selected = pool.StorageDevices?.Where(d => d.IsSelected).ToArray() ?? new PoolStorageDeviceItem[0];
                if (selected.Length == 0)
                    results.Add(new ValidationResult(PoolSettingsTag, $"Node {pool.HostName}: choose at least one disk for the pool."));
                foreach (var device in selected.Where(d => d.Tier < 1 || d.Tier > pool.MaxTier))
                    results.Add(new ValidationResult(PoolSettingsTag, $"Node {pool.HostName}: the disk {device.Name} has tier {device.Tier}; the pool has tiers 1 to {pool.MaxTier}."));
            }
        }

        #endregion
    }
}
