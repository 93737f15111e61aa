// Stand-in for EvveVex.Integrations.Common.Management.VirtualizationManagementService (maker's shared library):
// Hyper-V management over WMI (root\virtualization\v2) with the real System.Management.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security;
using System.Threading;
using EvveVex.Integrations.Common.Management.root.CIMV2;
using EvveVex.Integrations.Common.Management.root.Microsoft.Windows.Storage;
using EvveVex.Integrations.Common.Management.root.standardcimv2;
using EvveVex.Integrations.Common.Management.root.virtualization.v2;

namespace EvveVex.Integrations.Common.Management
{
    /// <summary>
    /// Kinds of virtual switch.
    /// </summary>
    public enum VirtualSwitchType
    {
        /// <summary>Bound to a physical adapter, not shared with the host.</summary>
        External,

        /// <summary>Bound to a physical adapter and shared with the host (a host adapter is added).</summary>
        Internal,

        /// <summary>Between virtual machines only.</summary>
        Private
    }

    /// <summary>
    /// How a virtual switch reserves bandwidth (Msvm_VirtualEthernetSwitchSettingData.BandwidthReservationMode).
    /// </summary>
    public enum BandwidthReservationMode : uint
    {
        /// <summary>The host's default.</summary>
        Default = 0,

        /// <summary>By relative weight.</summary>
        Weight = 1,

        /// <summary>In bits per second.</summary>
        Absolute = 2,

        /// <summary>No reservation.</summary>
        None = 3
    }

    /// <summary>
    /// Management of a Hyper-V host.
    /// </summary>
    public interface IVirtualizationManagementService : IManagementService
    {
        /// <summary>Gets whether Hyper-V (its WMI namespace) is there.</summary>
        bool IsInstalled { get; }

        /// <summary>Gets the host's fully qualified DNS name.</summary>
        string FullyQualifiedName { get; }

        /// <summary>Returns the host's physical disks that can be given to virtual machines (the offline ones).</summary>
        IEnumerable<Msvm_DiskDrive> GetAvailableStorage();

        /// <summary>Returns the host's disks that are neither boot nor system disks.</summary>
        IEnumerable<MSFT_Disk> GetAllAvailableStorage();

        /// <summary>Takes a host disk offline, so that it can be given to a virtual machine.</summary>
        void TakeDiskOffline(uint diskIndex);

        /// <summary>Asks a virtual machine to change state and waits for it.</summary>
        void RequestElementStateChange(Msvm_ComputerSystem virtualMachine, ElementRequestedState state);

        /// <summary>Returns a resource of a virtual machine by its instance id.</summary>
        CIM_ResourceAllocationSettingData GetVirtualMachineResource(string instanceId);

        /// <summary>Returns a new resource of a subtype with its default settings, to add to a machine or switch.</summary>
        T GetDefaultObjectFromPool<T>(string resourceSubType) where T : CIM_ResourceAllocationSettingData;

        /// <summary>Adds resources to a virtual machine; returns them as added.</summary>
        IEnumerable<T> AddVirtualMachineResource<T>(string virtualMachineId, params T[] resources) where T : CIM_ResourceAllocationSettingData;

        /// <summary>Applies changed resources of a virtual machine.</summary>
        void ModifyVirtualMachineResource(string virtualMachineId, IEnumerable<CIM_ResourceAllocationSettingData> resources);

        /// <summary>Removes resources (by WMI path) from their virtual machine.</summary>
        void RemoveVirtualMachineResource(string[] resourcePaths);

        /// <summary>Returns a new switch port feature setting with its defaults.</summary>
        T GetDefaultFeatureSetting<T>(string featureId) where T : WmiObject;

        /// <summary>Adds feature settings to a switch port connection.</summary>
        void AddVirtualSwitchPortFeature(string connectionId, params WmiObject[] features);

        /// <summary>Adds port connections to a virtual switch; returns them as added.</summary>
        IEnumerable<T> AddVirtualSwitchResource<T>(string virtualSwitchId, params T[] resources) where T : CIM_ResourceAllocationSettingData;

        /// <summary>Returns the host network adapter behind a switch port.</summary>
        MSFT_NetAdapter GetHostAdapter(Msvm_EthernetSwitchPort switchPort);

        /// <summary>Creates a dynamically expanding virtual hard disk (VHDX, or VHD by extension).</summary>
        void CreateVirtualHardDisk(string path, ulong maxSizeBytes);

        /// <summary>Creates a virtual machine.</summary>
        Msvm_ComputerSystem CreateVirtualMachine(string name, int cpuCount, int ramSizeMb, string dataRoot, bool generation2);

        /// <summary>Creates a virtual switch on a physical adapter.</summary>
        Msvm_VirtualEthernetSwitch CreateVirtualSwitch(string name, VirtualSwitchType type, string externalPortId, BandwidthReservationMode bandwidthReservationMode);
    }

    /// <summary>
    /// Management of a Hyper-V host over WMI.
    /// </summary>
    public class VirtualizationManagementService : ManagementService, IVirtualizationManagementService
    {
        private const uint JobStarted = 4096;
        private const ushort JobCompleted = 7;
        private const string RealizedSystem = "Microsoft:Hyper-V:System:Realized";

        /// <summary>
        /// Connects to a Hyper-V host with the given account.
        /// </summary>
        public VirtualizationManagementService(string server, string user, SecureString password)
            : base(server, user, password, @"root\virtualization\v2")
        {
        }

        #region :: Host ::

        /// <inheritdoc />
        public string FullyQualifiedName
        {
            get
            {
                using (var searcher = new ManagementObjectSearcher(GetScope(@"root\cimv2"), new ObjectQuery("SELECT DNSHostName, Domain, PartOfDomain FROM Win32_ComputerSystem")))
                {
                    var system = searcher.Get().Cast<ManagementBaseObject>().First();
                    var host = Convert.ToString(system["DNSHostName"]);
                    return Convert.ToBoolean(system["PartOfDomain"]) ? host + "." + system["Domain"] : host;
                }
            }
        }

        /// <inheritdoc />
        public IEnumerable<Msvm_DiskDrive> GetAvailableStorage()
        {
            var pool = GetPrimordialPool("Microsoft:Hyper-V:Physical Disk Drive");
            return GetAssociators<Msvm_DiskDrive>(pool.Path.Path);
        }

        /// <inheritdoc />
        public IEnumerable<MSFT_Disk> GetAllAvailableStorage()
        {
            return GetInstances<MSFT_Disk>("IsBoot = FALSE AND IsSystem = FALSE");
        }

        /// <inheritdoc />
        public void TakeDiskOffline(uint diskIndex)
        {
            var disk = GetInstances<MSFT_Disk>("Number = " + diskIndex).FirstOrDefault();
            if (disk == null)
                throw new InvalidOperationException(string.Format("Disk {0} cannot be found on {1}.", diskIndex, Server));
            disk.Offline();
        }

        /// <inheritdoc />
        public MSFT_NetAdapter GetHostAdapter(Msvm_EthernetSwitchPort switchPort)
        {
            // switch port - LAN endpoint - LAN endpoint - host (internal) port
            foreach (ManagementObject switchEndpoint in Associators(switchPort.Path, "Msvm_LANEndpoint"))
            {
                foreach (ManagementObject hostEndpoint in Associators(switchEndpoint.Path.Path, "Msvm_LANEndpoint"))
                {
                    foreach (ManagementObject port in Associators(hostEndpoint.Path.Path, "Msvm_InternalEthernetPort"))
                    {
                        var deviceId = Convert.ToString(port["DeviceID"]);
                        var guid = deviceId.Substring(deviceId.IndexOf(':') + 1).Trim('{', '}');
                        var adapter = GetInstances<MSFT_NetAdapter>(string.Format("DeviceID = '{{{0}}}'", EscapeParam(guid))).FirstOrDefault();
                        if (adapter != null)
                            return adapter;
                    }
                }
            }
            throw new InvalidOperationException(string.Format("No host adapter is connected to switch port '{0}'.", switchPort.ElementName));
        }

        #endregion

        #region :: Virtual machines ::

        /// <inheritdoc />
        public Msvm_ComputerSystem CreateVirtualMachine(string name, int cpuCount, int ramSizeMb, string dataRoot, bool generation2)
        {
            var settings = NewInstance("Msvm_VirtualSystemSettingData");
            settings["ElementName"] = name;
            settings["VirtualSystemSubType"] = generation2 ? "Microsoft:Hyper-V:SubType:2" : "Microsoft:Hyper-V:SubType:1";
            if (!string.IsNullOrEmpty(dataRoot))
            {
                settings["ConfigurationDataRoot"] = dataRoot;
                settings["SnapshotDataRoot"] = dataRoot;
                settings["SwapFileDataRoot"] = dataRoot;
            }

            var inParams = SystemService.GetMethodParameters("DefineSystem");
            inParams["SystemSettings"] = settings.GetText(TextFormat.WmiDtd20);
            var outParams = InvokeAndWait(SystemService, "DefineSystem", inParams);
            var virtualMachine = new ManagementObject(Scope, new ManagementPath(Convert.ToString(outParams["ResultingSystem"])), null);
            virtualMachine.Get();

            var realized = RealizedSettings(virtualMachine.Path.Path);
            var processor = Associators(realized.Path.Path, "Msvm_ProcessorSettingData").Cast<ManagementObject>().First();
            processor["VirtualQuantity"] = (ulong)cpuCount;
            var memory = Associators(realized.Path.Path, "Msvm_MemorySettingData").Cast<ManagementObject>().First();
            memory["VirtualQuantity"] = (ulong)ramSizeMb;
            memory["Reservation"] = (ulong)ramSizeMb;
            memory["Limit"] = (ulong)ramSizeMb;
            Modify(new ManagementBaseObject[] { processor, memory });

            return Wrap<Msvm_ComputerSystem>(virtualMachine);
        }

        /// <inheritdoc />
        public void RequestElementStateChange(Msvm_ComputerSystem virtualMachine, ElementRequestedState state)
        {
            var target = (ManagementObject)virtualMachine.ManagementObject;
            var inParams = target.GetMethodParameters("RequestStateChange");
            inParams["RequestedState"] = (ushort)state;
            InvokeAndWait(target, "RequestStateChange", inParams);
        }

        /// <inheritdoc />
        public CIM_ResourceAllocationSettingData GetVirtualMachineResource(string instanceId)
        {
            var resource = GetInstances<CIM_ResourceAllocationSettingData>(string.Format("InstanceID = '{0}'", EscapeParam(instanceId))).FirstOrDefault();
            if (resource == null)
                throw new InvalidOperationException(string.Format("Resource '{0}' cannot be found on {1}.", instanceId, Server));
            return resource;
        }

        /// <inheritdoc />
        public T GetDefaultObjectFromPool<T>(string resourceSubType) where T : CIM_ResourceAllocationSettingData
        {
            var pool = GetPrimordialPool(resourceSubType);
            var capabilities = Associators(pool.Path.Path, "Msvm_AllocationCapabilities").Cast<ManagementObject>().First();
            return Wrap<T>(DefaultSetting(capabilities));
        }

        /// <inheritdoc />
        public IEnumerable<T> AddVirtualMachineResource<T>(string virtualMachineId, params T[] resources) where T : CIM_ResourceAllocationSettingData
        {
            var settings = RealizedSettings(GetVirtualMachine(virtualMachineId).Path);
            var inParams = SystemService.GetMethodParameters("AddResourceSettings");
            inParams["AffectedConfiguration"] = settings.Path.Path;
            inParams["ResourceSettings"] = resources.Select(r => r.GetEmbeddedText()).ToArray();
            var outParams = InvokeAndWait(SystemService, "AddResourceSettings", inParams);
            return Resulting<T>(outParams, "ResultingResourceSettings");
        }

        /// <inheritdoc />
        public void ModifyVirtualMachineResource(string virtualMachineId, IEnumerable<CIM_ResourceAllocationSettingData> resources)
        {
            GetVirtualMachine(virtualMachineId);
            Modify(resources.Select(r => r.ManagementObject).ToArray());
        }

        /// <inheritdoc />
        public void RemoveVirtualMachineResource(string[] resourcePaths)
        {
            var inParams = SystemService.GetMethodParameters("RemoveResourceSettings");
            inParams["ResourceSettings"] = resourcePaths;
            InvokeAndWait(SystemService, "RemoveResourceSettings", inParams);
        }

        /// <inheritdoc />
        public void CreateVirtualHardDisk(string path, ulong maxSizeBytes)
        {
            var disk = NewInstance("Msvm_VirtualHardDiskSettingData");
            disk["Path"] = path;
            disk["MaxInternalSize"] = maxSizeBytes;
            disk["Type"] = (ushort)3; // dynamically expanding
            disk["Format"] = path.EndsWith(".vhd", StringComparison.OrdinalIgnoreCase) ? (ushort)2 : (ushort)3;

            var imageService = Query("SELECT * FROM Msvm_ImageManagementService").Cast<ManagementObject>().First();
            var inParams = imageService.GetMethodParameters("CreateVirtualHardDisk");
            inParams["VirtualDiskSettingData"] = disk.GetText(TextFormat.WmiDtd20);
            InvokeAndWait(imageService, "CreateVirtualHardDisk", inParams);
        }

        #endregion

        #region :: Virtual switches ::

        /// <inheritdoc />
        public Msvm_VirtualEthernetSwitch CreateVirtualSwitch(string name, VirtualSwitchType type, string externalPortId, BandwidthReservationMode bandwidthReservationMode)
        {
            var settings = NewInstance("Msvm_VirtualEthernetSwitchSettingData");
            settings["ElementName"] = name;
            settings["BandwidthReservationMode"] = (uint)bandwidthReservationMode;

            var ports = new List<string>();
            if (type != VirtualSwitchType.Private)
            {
                var condition = string.Format("Name = '{0}' OR DeviceID = '{0}'", EscapeParam(externalPortId));
                var external = GetInstances<Msvm_ExternalEthernetPort>(condition).FirstOrDefault();
                if (external == null)
                    throw new InvalidOperationException(string.Format("Network adapter '{0}' cannot be found on {1}.", externalPortId, Server));
                ports.Add(NewConnection(name, external.Path).GetEmbeddedText());
            }
            if (type == VirtualSwitchType.Internal)
            {
                var host = GetInstances<Msvm_ComputerSystem>(string.Format("Name = '{0}'", EscapeParam(GetInstances<Msvm_VirtualSystemManagementService>().First().SystemName))).First();
                ports.Add(NewConnection(name, host.Path).GetEmbeddedText());
            }

            var inParams = SwitchService.GetMethodParameters("DefineSystem");
            inParams["SystemSettings"] = settings.GetText(TextFormat.WmiDtd20);
            inParams["ResourceSettings"] = ports.ToArray();
            var outParams = InvokeAndWait(SwitchService, "DefineSystem", inParams);
            var virtualSwitch = new ManagementObject(Scope, new ManagementPath(Convert.ToString(outParams["ResultingSystem"])), null);
            virtualSwitch.Get();
            return Wrap<Msvm_VirtualEthernetSwitch>(virtualSwitch);
        }

        /// <inheritdoc />
        public IEnumerable<T> AddVirtualSwitchResource<T>(string virtualSwitchId, params T[] resources) where T : CIM_ResourceAllocationSettingData
        {
            var virtualSwitch = GetInstances<Msvm_VirtualEthernetSwitch>(string.Format("Name = '{0}'", EscapeParam(virtualSwitchId))).FirstOrDefault();
            if (virtualSwitch == null)
                throw new InvalidOperationException(string.Format("Virtual switch '{0}' cannot be found on {1}.", virtualSwitchId, Server));
            var settings = GetAssociators<Msvm_VirtualEthernetSwitchSettingData>(virtualSwitch.Path).First();

            var inParams = SwitchService.GetMethodParameters("AddResourceSettings");
            inParams["AffectedConfiguration"] = settings.Path;
            inParams["ResourceSettings"] = resources.Select(r => r.GetEmbeddedText()).ToArray();
            var outParams = InvokeAndWait(SwitchService, "AddResourceSettings", inParams);
            return Resulting<T>(outParams, "ResultingResourceSettings");
        }

        /// <inheritdoc />
        public T GetDefaultFeatureSetting<T>(string featureId) where T : WmiObject
        {
            var capabilities = Query(string.Format("SELECT * FROM Msvm_EthernetSwitchFeatureCapabilities WHERE FeatureId = '{0}'", EscapeParam(featureId)))
                .Cast<ManagementObject>().FirstOrDefault();
            if (capabilities == null)
                throw new InvalidOperationException(string.Format("Switch feature '{0}' is not supported on {1}.", featureId, Server));
            return Wrap<T>(DefaultSetting(capabilities));
        }

        /// <inheritdoc />
        public void AddVirtualSwitchPortFeature(string connectionId, params WmiObject[] features)
        {
            var connection = GetInstances<Msvm_EthernetPortAllocationSettingData>(string.Format("InstanceID = '{0}'", EscapeParam(connectionId))).FirstOrDefault();
            if (connection == null)
                throw new InvalidOperationException(string.Format("Port connection '{0}' cannot be found on {1}.", connectionId, Server));

            var inParams = SystemService.GetMethodParameters("AddFeatureSettings");
            inParams["AffectedConfiguration"] = connection.Path;
            inParams["FeatureSettings"] = features.Select(f => f.GetEmbeddedText()).ToArray();
            InvokeAndWait(SystemService, "AddFeatureSettings", inParams);
        }

        #endregion

        #region :: Helpers ::

        private ManagementObject SystemService
        {
            get { return Query("SELECT * FROM Msvm_VirtualSystemManagementService").Cast<ManagementObject>().First(); }
        }

        private ManagementObject SwitchService
        {
            get { return Query("SELECT * FROM Msvm_VirtualEthernetSwitchManagementService").Cast<ManagementObject>().First(); }
        }

        private Msvm_ComputerSystem GetVirtualMachine(string virtualMachineId)
        {
            var virtualMachine = GetInstances<Msvm_ComputerSystem>(string.Format("Name = '{0}'", EscapeParam(virtualMachineId))).FirstOrDefault();
            if (virtualMachine == null)
                throw new InvalidOperationException(string.Format("Virtual machine '{0}' cannot be found on {1}.", virtualMachineId, Server));
            return virtualMachine;
        }

        private ManagementObject RealizedSettings(string virtualMachinePath)
        {
            return Associators(virtualMachinePath, "Msvm_VirtualSystemSettingData").Cast<ManagementObject>()
                .First(s => RealizedSystem.Equals(Convert.ToString(s["VirtualSystemType"]), StringComparison.OrdinalIgnoreCase));
        }

        private ManagementObject GetPrimordialPool(string resourceSubType)
        {
            var pool = Query(string.Format("SELECT * FROM Msvm_ResourcePool WHERE ResourceSubType = '{0}' AND Primordial = TRUE", EscapeParam(resourceSubType)))
                .Cast<ManagementObject>().FirstOrDefault();
            if (pool == null)
                throw new InvalidOperationException(string.Format("Resource pool '{0}' cannot be found on {1}.", resourceSubType, Server));
            return pool;
        }

        /// <summary>
        /// The default setting of a capabilities object (the one whose Msvm_SettingsDefineCapabilities.ValueRole is 0).
        /// </summary>
        private ManagementObject DefaultSetting(ManagementObject capabilities)
        {
            var query = string.Format("REFERENCES OF {{{0}}} WHERE ResultClass = Msvm_SettingsDefineCapabilities", capabilities.Path.Path);
            foreach (ManagementObject reference in Query(query))
            {
                if (Convert.ToUInt16(reference["ValueRole"]) != 0)
                    continue;
                var setting = new ManagementObject(Scope, new ManagementPath(Convert.ToString(reference["PartComponent"])), null);
                setting.Get();
                return setting;
            }
            throw new InvalidOperationException(string.Format("No default setting for '{0}' on {1}.", capabilities.Path.Path, Server));
        }

        private Msvm_EthernetPortAllocationSettingData NewConnection(string name, string hostResource)
        {
            var connection = GetDefaultObjectFromPool<Msvm_EthernetPortAllocationSettingData>("Microsoft:Hyper-V:Ethernet Connection");
            connection.ElementName = name;
            connection.HostResource = new[] { hostResource };
            return connection;
        }

        private void Modify(ManagementBaseObject[] resources)
        {
            var inParams = SystemService.GetMethodParameters("ModifyResourceSettings");
            inParams["ResourceSettings"] = resources.Select(r => r.GetText(TextFormat.WmiDtd20)).ToArray();
            InvokeAndWait(SystemService, "ModifyResourceSettings", inParams);
        }

        private ManagementObject NewInstance(string className)
        {
            using (var wmiClass = new ManagementClass(Scope, new ManagementPath(className), null))
            {
                return wmiClass.CreateInstance();
            }
        }

        private ManagementObjectCollection Associators(string path, string resultClass)
        {
            return Query(string.Format("ASSOCIATORS OF {{{0}}} WHERE ResultClass = {1}", path, resultClass));
        }

        private IEnumerable<T> Resulting<T>(ManagementBaseObject outParams, string name) where T : WmiObject
        {
            var paths = outParams[name] as string[] ?? new string[0];
            return paths.Select(p =>
            {
                var resource = new ManagementObject(Scope, new ManagementPath(p), null);
                resource.Get();
                return Wrap<T>(resource);
            }).ToList();
        }

        /// <summary>
        /// Invokes a method and, when it starts a job, waits for the job to end.
        /// </summary>
        /// <exception cref="InvalidOperationException">The method or its job failed.</exception>
        private ManagementBaseObject InvokeAndWait(ManagementObject target, string method, ManagementBaseObject inParams)
        {
            var outParams = target.InvokeMethod(method, inParams, null);
            var code = Convert.ToUInt32(outParams["ReturnValue"]);
            if (code == JobStarted)
                WaitForJob(Convert.ToString(outParams["Job"]), method);
            else if (code != 0)
                throw new InvalidOperationException(string.Format("{0} failed on {1} with return value {2}.", method, Server, code));
            return outParams;
        }

        private void WaitForJob(string jobPath, string method)
        {
            var job = new ManagementObject(Scope, new ManagementPath(jobPath), null);
            while (true)
            {
                job.Get();
                var state = Convert.ToUInt16(job["JobState"]);
                if (state == JobCompleted)
                    return;
                // 2 new, 3 starting, 4 running, 5 suspended, 6 shutting down: still going
                if (state < 2 || state > 6)
                    throw new InvalidOperationException(string.Format("{0} failed on {1}: {2}", method, Server, job["ErrorDescription"]));
                Thread.Sleep(500);
            }
        }

        #endregion
    }
}
