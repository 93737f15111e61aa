// Stand-in for EvveVex.Integrations.Common.Management.EvveVexManagementService (maker's shared library):
// the management service of a Windows host (WMI root\cimv2) over the real System.Management.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Security;
using System.ServiceProcess;
using EvveVex.Integrations.Common.Management.root.CIMV2;
using EvveVex.Integrations.Common.Core;
using EvveVex.Integrations.Common.Management.root.Microsoft.Windows.ServerManager;
using EvveVex.Integrations.Common.Management.root.Microsoft.Windows.Storage;

namespace EvveVex.Integrations.Common.Management
{
    /// <summary>
    /// Management of a Windows host.
    /// </summary>
    public interface IEvveVexManagementService : IHostService, IManagementService, IIscsiInitiatorService, IServerComponentService
    {
        /// <summary>Returns the Windows services matching a WQL condition.</summary>
        IEnumerable<Win32_Service> GetWinServices(string condition);

        /// <summary>Returns the services a service depends on.</summary>
        IEnumerable<Win32_Service> GetWinServiceDependencies(string name);

        /// <summary>Starts a Windows service.</summary>
        void StartWinService(string name);

        /// <summary>Stops a Windows service.</summary>
        void StopWinService(string name);

        /// <summary>Changes the settings of a Windows service.</summary>
        void ChangeWinService(string name, string[] dependencies = null);

        /// <summary>Waits until a Windows service reaches a state.</summary>
        bool WaitForWinServiceState(string name, ServiceControllerStatus state, TimeSpan timeout);

        /// <summary>Updates the host's storage cache (as Update-HostStorageCache).</summary>
        void RefreshDisks();

        /// <summary>Rescans the host's storage for new disks.</summary>
        void RescanDisks();

        /// <summary>Refreshes the data of one disk.</summary>
        void RefreshDisk(uint diskIndex);

        /// <summary>Returns the host's disks.</summary>
        IEnumerable<MSFT_Disk> GetDisks();

        /// <summary>Returns the partitions of a disk.</summary>
        IEnumerable<MSFT_Partition> GetPartitions(uint diskIndex);

        /// <summary>Tells whether a disk has partitions.</summary>
        bool IsDiskPartitioned(uint diskIndex);

        /// <summary>Brings a disk online.</summary>
        void BringDiskOnline(uint diskIndex);

        /// <summary>Sets or clears the read-only attribute of a disk.</summary>
        void SetDiskReadOnlyAttribute(uint diskIndex, bool readOnly);

        /// <summary>Initializes a raw disk with a partition style.</summary>
        void InitializeDisk(uint diskIndex, DiskPartitionStyle partitionStyle);

        /// <summary>Changes the partition style of a disk; RAW clears the disk.</summary>
        void SetDiskPartitionStyle(uint diskIndex, DiskPartitionStyle partitionStyle);

        /// <summary>Creates a partition of the given size (or of all the free space) on a disk.</summary>
        MSFT_Partition CreatePartition(uint diskIndex, ulong? size = null, bool useMaximumSize = false, bool autoAssignDriveLetter = false);

        /// <summary>Formats a volume.</summary>
        void FormatVolume(string volumePath, string fileSystem, string label);

        /// <summary>Returns the IP configuration of a network interface.</summary>
        NetIpConfiguration GetNetIpConfiguration(uint interfaceIndex, NetPolicyStore store = NetPolicyStore.ActiveStore);

        /// <summary>Returns the connection name of a network adapter (by Win32_NetworkAdapter device id).</summary>
        string GetNetworkAdapterName(string deviceId);

        /// <summary>Renames the connection of a network adapter.</summary>
        void RenameNetworkAdapter(string deviceId, string name);

        /// <summary>Enables or disables protocol bindings (component ids, e.g. ms_tcpip6) of a network adapter.</summary>
        void SetNetworkAdapterBindings(string deviceId, string[] bindings, bool enable);

        /// <summary>Starts a process on the host.</summary>
        void CreateProcess(string commandLine);

        /// <summary>Returns the host's local user accounts.</summary>
        IEnumerable<Win32_UserAccount> GetUserAccounts();

        /// <summary>Returns the user accounts in the host's local Administrators group.</summary>
        IEnumerable<Win32_UserAccount> GetLocalAdministrators();

        /// <summary>Connects the host's iSCSI initiator to a target (by IQN), persistently.</summary>
        void QuikIscsiConnect(string nodeAddress);

        /// <summary>Gets whether UEFI secure boot is on.</summary>
        bool SecureBootEnabled { get; }

        /// <summary>Tells whether the power plan at a Win32_PowerPlan path is the active one.</summary>
        bool IsPowerPlanActive(string powerPlanPath);

        /// <summary>Returns the security descriptor of a file or folder on the host.</summary>
        Win32_SecurityDescriptor GetSecurityDescriptor(string path);

        /// <summary>Sets the security descriptor of a file or folder on the host.</summary>
        void SetSecurityDescriptor(string path, Win32_SecurityDescriptor descriptor);

        /// <summary>Returns a product of the maker installed on the host, or null.</summary>
        T GetProduct<T>() where T : EvveVexProduct, new();

        /// <summary>Gets whether the storage server is installed (serverInstalled of the Executive key).</summary>
        bool ServerInstalled { get; }

        /// <summary>Sets the storage server's Rank value.</summary>
        uint Rank { set; }

        /// <summary>Sets the storage server's ShutdownDirty value.</summary>
        int ShutdownDirty { set; }

        /// <summary>Returns the host's roles and features with the name of a server component.</summary>
        MSFT_ServerManagerServerComponent[] FindServerComponents(ServerComponent component);
    }

    /// <summary>
    /// Installation of MSI packages on a host.
    /// </summary>
    public interface IProductService
    {
        /// <summary>Installs an MSI package that is on the host (Win32_Product.Install).</summary>
        /// <param name="packagePath">Path of the package on the host.</param>
        /// <param name="options">Command line options (PROPERTY=value …).</param>
        /// <param name="allUsers">True to install for every user.</param>
        void InstallMsiPackage(string packagePath, string options, bool allUsers);
    }

    /// <summary>
    /// The iSCSI initiator of a host.
    /// </summary>
    public interface IIscsiInitiatorService
    {
        /// <summary>Gets the iSCSI node name (IQN) of the host's initiator.</summary>
        string iSCSINodeName { get; }

        /// <summary>Sets the iSCSI node name (IQN) of the host's initiator.</summary>
        void SetiSCSINodeName(string nodeName);
    }

    /// <summary>
    /// Management of a Windows host over WMI.
    /// </summary>
    public partial class EvveVexManagementService : HostService, IEvveVexManagementService, IProductService
    {
        private const string StorageNamespace = @"root\Microsoft\Windows\Storage";
        private const string StandardCimv2Namespace = @"root\standardcimv2";
        private const ushort IPv4Family = 2;
        private const uint HKeyLocalMachine = 0x80000002;
        private const string ProductsKey = @"SOFTWARE\Evvevex";
        private const string ExecutiveKey = @"SOFTWARE\Evvevex\Executive";

        /// <summary>
        /// Connects to a host with the given account.
        /// </summary>
        /// <param name="server">Host name or address.</param>
        /// <param name="user">User name; null for the current account.</param>
        /// <param name="password">Password of <paramref name="user"/>.</param>
        public EvveVexManagementService(string server, string user, SecureString password)
            : base(server, user, password)
        {
        }

        /// <inheritdoc />
        public string iSCSINodeName
        {
            get
            {
                var initiator = GetIscsiInitiator();
                return initiator == null ? null : Convert.ToString(initiator["iSCSINodeName"]);
            }
        }

        /// <inheritdoc />
        public void SetiSCSINodeName(string nodeName)
        {
            var initiator = GetIscsiInitiator();
            if (initiator == null)
                throw new InvalidOperationException(string.Format("The iSCSI initiator service is not available on {0}.", Server));

            var inParams = initiator.GetMethodParameters("SetIScsiInitiatorNodeName");
            inParams["InitiatorNodeName"] = nodeName;
            var outParams = initiator.InvokeMethod("SetIScsiInitiatorNodeName", inParams, null);
            var code = outParams == null ? 0u : Convert.ToUInt32(outParams["ReturnValue"]);
            if (code != 0)
                throw new InvalidOperationException(string.Format("SetIScsiInitiatorNodeName failed with return value {0}.", code));
        }

        #region :: Disks ::

        /// <inheritdoc />
        public void RefreshDisks()
        {
            using (var setting = new ManagementClass(GetScope(StorageNamespace), new ManagementPath("MSFT_StorageSetting"), null))
            {
                CheckReturnValue(setting.InvokeMethod("UpdateHostStorageCache", null, null), "UpdateHostStorageCache");
            }
        }

        /// <inheritdoc />
        public void RescanDisks()
        {
            foreach (var subSystem in GetInstances<MSFT_StorageSubSystem>())
                subSystem.Rescan();
        }

        /// <inheritdoc />
        public void RefreshDisk(uint diskIndex)
        {
            GetDisk(diskIndex).Invoke("Refresh");
        }

        /// <inheritdoc />
        public IEnumerable<MSFT_Disk> GetDisks()
        {
            return GetInstances<MSFT_Disk>();
        }

        /// <inheritdoc />
        public IEnumerable<MSFT_Partition> GetPartitions(uint diskIndex)
        {
            return GetInstances<MSFT_Partition>("DiskNumber = " + diskIndex);
        }

        /// <inheritdoc />
        public bool IsDiskPartitioned(uint diskIndex)
        {
            return GetPartitions(diskIndex).Any();
        }

        /// <inheritdoc />
        public void BringDiskOnline(uint diskIndex)
        {
            GetDisk(diskIndex).Invoke("Online");
        }

        /// <inheritdoc />
        public void SetDiskReadOnlyAttribute(uint diskIndex, bool readOnly)
        {
            GetDisk(diskIndex).Invoke("SetAttributes", ("IsReadOnly", readOnly));
        }

        /// <inheritdoc />
        public void InitializeDisk(uint diskIndex, DiskPartitionStyle partitionStyle)
        {
            GetDisk(diskIndex).Invoke("Initialize", ("PartitionStyle", (ushort)partitionStyle));
        }

        /// <inheritdoc />
        public void SetDiskPartitionStyle(uint diskIndex, DiskPartitionStyle partitionStyle)
        {
            var disk = GetDisk(diskIndex);
            if (partitionStyle == DiskPartitionStyle.RAW)
                disk.Invoke("Clear", ("RemoveData", true), ("RemoveOEM", true));
            else if (disk.PartitionStyle == DiskPartitionStyle.RAW)
                disk.Invoke("Initialize", ("PartitionStyle", (ushort)partitionStyle));
            else if (disk.PartitionStyle != partitionStyle)
                disk.Invoke("ConvertStyle", ("PartitionStyle", (ushort)partitionStyle));
        }

        /// <inheritdoc />
        public MSFT_Partition CreatePartition(uint diskIndex, ulong? size = null, bool useMaximumSize = false, bool autoAssignDriveLetter = false)
        {
            var parameters = new List<(string, object)> { ("UseMaximumSize", useMaximumSize), ("AssignDriveLetter", autoAssignDriveLetter) };
            if (size.HasValue)
                parameters.Add(("Size", size.Value));

            var outParams = GetDisk(diskIndex).Invoke("CreatePartition", parameters.ToArray());
            var created = (ManagementBaseObject)outParams["CreatedPartition"];
            return GetInstances<MSFT_Partition>(string.Format("DiskNumber = {0} AND PartitionNumber = {1}", diskIndex, created["PartitionNumber"])).First();
        }

        /// <inheritdoc />
        public void FormatVolume(string volumePath, string fileSystem, string label)
        {
            var volume = GetInstances<MSFT_Volume>(string.Format("Path = '{0}'", EscapeParam(volumePath))).FirstOrDefault();
            if (volume == null)
                throw new InvalidOperationException(string.Format("Volume '{0}' cannot be found on {1}.", volumePath, Server));
            volume.Format(fileSystem ?? "NTFS", label);
        }

        #endregion

        #region :: Network ::

        /// <inheritdoc />
        public NetIpConfiguration GetNetIpConfiguration(uint interfaceIndex, NetPolicyStore store = NetPolicyStore.ActiveStore)
        {
            var scope = GetScope(StandardCimv2Namespace);
            var filter = string.Format("InterfaceIndex = {0}", interfaceIndex);

            var addresses = Select(scope, string.Format("SELECT IPAddress, PrefixLength, AddressFamily FROM MSFT_NetIPAddress WHERE {0} AND Store = {1}", filter, (byte)store))
                .Select(a => new NetIpAddress
                {
                    IpAddress = ParseAddress(Convert.ToString(a["IPAddress"])),
                    PrefixLength = Convert.ToByte(a["PrefixLength"]),
                    IsIpv4 = Convert.ToUInt16(a["AddressFamily"]) == IPv4Family
                }).ToList();

            var ipv4 = Select(scope, string.Format("SELECT Dhcp FROM MSFT_NetIPInterface WHERE {0} AND AddressFamily = {1} AND Store = {2}", filter, IPv4Family, (byte)store)).FirstOrDefault();

            var gateways = Select(scope, string.Format("SELECT NextHop FROM MSFT_NetRoute WHERE {0} AND (DestinationPrefix = '0.0.0.0/0' OR DestinationPrefix = '::/0')", filter))
                .Select(r => ParseAddress(Convert.ToString(r["NextHop"])))
                .Where(a => a != null && !a.Equals(IPAddress.Any) && !a.Equals(IPAddress.IPv6Any)).ToArray();

            var dns = Select(scope, string.Format("SELECT ServerAddresses FROM MSFT_DNSClientServerAddress WHERE {0}", filter))
                .SelectMany(d => d["ServerAddresses"] as string[] ?? new string[0])
                .Select(ParseAddress).Where(a => a != null).ToArray();

            return new NetIpConfiguration
            {
                InterfaceIndex = interfaceIndex,
                Ipv4Interface = ipv4 == null ? null : new NetIpInterface { Dhcp = Convert.ToUInt32(ipv4["Dhcp"]) == 1 },
                IpAddresses = addresses,
                DefaultGateways = gateways,
                DnsServers = dns
            };
        }

        /// <inheritdoc />
        public string GetNetworkAdapterName(string deviceId)
        {
            return GetNetworkAdapter(deviceId).NetConnectionId;
        }

        /// <inheritdoc />
        public void RenameNetworkAdapter(string deviceId, string name)
        {
            var adapter = (ManagementObject)GetNetworkAdapter(deviceId).ManagementObject;
            adapter["NetConnectionID"] = name;
            adapter.Put();
        }

        /// <inheritdoc />
        public void SetNetworkAdapterBindings(string deviceId, string[] bindings, bool enable)
        {
            var adapterName = GetNetworkAdapterName(deviceId);
            var scope = GetScope(StandardCimv2Namespace);
            foreach (var binding in bindings ?? new string[0])
            {
                var wql = string.Format("SELECT * FROM MSFT_NetAdapterBindingSettingData WHERE Name = '{0}' AND ComponentID = '{1}'", EscapeParam(adapterName), EscapeParam(binding));
                foreach (ManagementObject setting in Select(scope, wql))
                    CheckReturnValue(setting.InvokeMethod(enable ? "Enable" : "Disable", null, null), enable ? "Enable" : "Disable");
            }
        }

        /// <inheritdoc />
        public void CreateProcess(string commandLine)
        {
            using (var process = GetClass("Win32_Process"))
            {
                var inParams = process.GetMethodParameters("Create");
                inParams["CommandLine"] = commandLine;
                CheckReturnValue(process.InvokeMethod("Create", inParams, null), "Win32_Process.Create");
            }
        }

        private Win32_NetworkAdapter GetNetworkAdapter(string deviceId)
        {
            var adapter = GetInstances<Win32_NetworkAdapter>(string.Format("DeviceID = '{0}'", EscapeParam(deviceId))).FirstOrDefault();
            if (adapter == null)
                throw new InvalidOperationException(string.Format("Network adapter '{0}' cannot be found on {1}.", deviceId, Server));
            return adapter;
        }

        private static List<ManagementBaseObject> Select(ManagementScope scope, string wql)
        {
            using (var searcher = new ManagementObjectSearcher(scope, new ObjectQuery(wql)))
            {
                return searcher.Get().Cast<ManagementBaseObject>().ToList();
            }
        }

        private static IPAddress ParseAddress(string text)
        {
            IPAddress address;
            return IPAddress.TryParse((text ?? string.Empty).Split('%')[0], out address) ? address : null;
        }

        #endregion

        #region :: Accounts, iSCSI, boot, power ::

        /// <inheritdoc />
        public IEnumerable<Win32_UserAccount> GetUserAccounts()
        {
            return GetInstances<Win32_UserAccount>("LocalAccount = TRUE");
        }

        /// <inheritdoc />
        public IEnumerable<Win32_UserAccount> GetLocalAdministrators()
        {
            // the local Administrators group has the well-known SID S-1-5-32-544 in every language
            var group = Query("SELECT * FROM Win32_Group WHERE LocalAccount = TRUE AND SID = 'S-1-5-32-544'").Cast<ManagementObject>().First();
            var wql = string.Format("ASSOCIATORS OF {{{0}}} WHERE AssocClass = Win32_GroupUser Role = GroupComponent ResultClass = Win32_UserAccount", group.Path.Path);
            return Query(wql).Cast<ManagementBaseObject>().Select(o => new Win32_UserAccount(o)).ToList();
        }

        /// <inheritdoc />
        public void QuikIscsiConnect(string nodeAddress)
        {
            using (var target = new ManagementClass(GetScope(StorageNamespace), new ManagementPath("MSFT_iSCSITarget"), null))
            {
                var inParams = target.GetMethodParameters("Connect");
                inParams["NodeAddress"] = nodeAddress;
                inParams["IsPersistent"] = true;
                CheckReturnValue(target.InvokeMethod("Connect", inParams, null), "MSFT_iSCSITarget.Connect");
            }
        }

        /// <inheritdoc />
        public Win32_SecurityDescriptor GetSecurityDescriptor(string path)
        {
            var outParams = FileSecuritySetting(path).InvokeMethod("GetSecurityDescriptor", null, null);
            CheckReturnValue(outParams, "GetSecurityDescriptor");
            return new Win32_SecurityDescriptor((ManagementBaseObject)outParams["Descriptor"]);
        }

        /// <inheritdoc />
        public void SetSecurityDescriptor(string path, Win32_SecurityDescriptor descriptor)
        {
            var setting = FileSecuritySetting(path);
            var inParams = setting.GetMethodParameters("SetSecurityDescriptor");
            inParams["Descriptor"] = descriptor.ManagementObject;
            CheckReturnValue(setting.InvokeMethod("SetSecurityDescriptor", inParams, null), "SetSecurityDescriptor");
        }

        /// <inheritdoc />
        public T GetProduct<T>() where T : EvveVexProduct, new()
        {
            var product = new T();
            var key = ProductsKey + "\\" + product.RegistryKeyName;
            if (ReadRegistry("EnumValues", key, null) == null)
                return null;

            // the storage server key names the installed product's key
            var productKey = ReadString(key, "BaseProductKey") ?? key;
            product.InstallPath = ReadString(productKey, "InstallPath");
            product.ProductName = ReadString(productKey, "ProductName");
            product.ProductType = ReadString(productKey, "ProductType");
            product.ProductVersion = ParseVersion(ReadString(productKey, "ProductVersion"));
            product.ProductBuild = ParseVersion(ReadString(productKey, "ProductBuild"));
            var smp = product as StorageManagementProvider;
            if (smp != null)
                smp.ConfigPath = ReadString(productKey, "ConfigPath");
            return product;
        }

        /// <inheritdoc />
        public bool ServerInstalled
        {
            get
            {
                var result = ReadRegistry("GetDWORDValue", ExecutiveKey, "serverInstalled");
                return result != null && Convert.ToUInt32(result["uValue"]) == 1;
            }
        }

        /// <inheritdoc />
        public uint Rank
        {
            set { WriteDword(ExecutiveKey, "Rank", value); }
        }

        /// <inheritdoc />
        public int ShutdownDirty
        {
            set { WriteDword(ExecutiveKey, "ShutdownDirty", unchecked((uint)value)); }
        }

        private string ReadString(string key, string value)
        {
            var result = ReadRegistry("GetStringValue", key, value);
            return result == null ? null : result["sValue"] as string;
        }

        /// <summary>
        /// Calls a StdRegProv read method on HKLM; null when it reports an error (no such key or value).
        /// </summary>
        private ManagementBaseObject ReadRegistry(string method, string key, string value)
        {
            using (var registry = GetClass("StdRegProv"))
            {
                return Invoke(registry, method, key, value);
            }
        }

        private void WriteDword(string key, string value, uint data)
        {
            using (var registry = GetClass("StdRegProv"))
            {
                var inParams = registry.GetMethodParameters("SetDWORDValue");
                inParams["hDefKey"] = HKeyLocalMachine;
                inParams["sSubKeyName"] = key;
                inParams["sValueName"] = value;
                inParams["uValue"] = data;
                CheckReturnValue(registry.InvokeMethod("SetDWORDValue", inParams, null), "SetDWORDValue");
            }
        }

        private static Version ParseVersion(string text)
        {
            Version version;
            return Version.TryParse(text, out version) ? version : null;
        }

        private ManagementObject FileSecuritySetting(string path)
        {
            return new ManagementObject(Scope, new ManagementPath(string.Format("Win32_LogicalFileSecuritySetting.Path='{0}'", EscapeParam(path))), null);
        }

        /// <inheritdoc />
        public void InstallMsiPackage(string packagePath, string options, bool allUsers)
        {
            using (var product = GetClass("Win32_Product"))
            {
                var inParams = product.GetMethodParameters("Install");
                inParams["PackageLocation"] = packagePath;
                inParams["Options"] = options ?? string.Empty;
                inParams["AllUsers"] = allUsers;
                var outParams = product.InvokeMethod("Install", inParams, null);
                // 3010: installed, a restart is needed to complete
                if (Convert.ToUInt32(outParams["ReturnValue"]) != 3010)
                    CheckReturnValue(outParams, "Win32_Product.Install");
            }
        }

        /// <inheritdoc />
        public bool SecureBootEnabled
        {
            get
            {
                using (var registry = GetClass("StdRegProv"))
                {
                    var inParams = registry.GetMethodParameters("GetDWORDValue");
                    inParams["hDefKey"] = HKeyLocalMachine;
                    inParams["sSubKeyName"] = @"SYSTEM\CurrentControlSet\Control\SecureBoot\State";
                    inParams["sValueName"] = "UEFISecureBootEnabled";
                    var outParams = registry.InvokeMethod("GetDWORDValue", inParams, null);
                    // no such value on BIOS machines: secure boot is off
                    return Convert.ToUInt32(outParams["ReturnValue"]) == 0 && Convert.ToUInt32(outParams["uValue"]) == 1;
                }
            }
        }

        /// <inheritdoc />
        public bool IsPowerPlanActive(string powerPlanPath)
        {
            var plan = new ManagementObject(GetScope(@"root\cimv2\power"), new ManagementPath(powerPlanPath), null);
            plan.Get();
            return Convert.ToBoolean(plan["IsActive"]);
        }

        #endregion

        #region :: Disk helpers ::

        private MSFT_Disk GetDisk(uint diskIndex)
        {
            var disk = GetInstances<MSFT_Disk>("Number = " + diskIndex).FirstOrDefault();
            if (disk == null)
                throw new InvalidOperationException(string.Format("Disk {0} cannot be found on {1}.", diskIndex, Server));
            return disk;
        }

        private static void CheckReturnValue(ManagementBaseObject outParams, string method)
        {
            var code = outParams == null ? 0u : Convert.ToUInt32(outParams["ReturnValue"]);
            if (code != 0)
                throw new InvalidOperationException(string.Format("{0} failed with return value {1}.", method, code));
        }

        #endregion

        #region :: Server components ::

        /// <inheritdoc />
        public MSFT_ServerManagerServerComponent[] FindServerComponents(ServerComponent component)
        {
            var name = component.GetDescription();
            using (var tasks = new ManagementClass(GetScope(ServerManagerNamespace), new ManagementPath("MSFT_ServerManagerDeploymentTasks"), null))
            {
                return RunServerManagerRequest(tasks, "GetServerComponentsAsync", tasks.GetMethodParameters("GetServerComponentsAsync"),
                        "GetEnumerationRequestState", "EnumerationRequestState", string.Format("Listing the roles and features of {0} failed.", Server))
                    .Select(c => new MSFT_ServerManagerServerComponent(c))
                    .Where(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)).ToArray();
            }
        }

        #endregion

        private ManagementObject GetIscsiInitiator()
        {
            using (var searcher = new ManagementObjectSearcher(GetScope(@"root\wmi"), new ObjectQuery("SELECT * FROM MSiSCSIInitiator_MethodClass")))
            {
                return searcher.Get().Cast<ManagementObject>().FirstOrDefault();
            }
        }
    }
}
