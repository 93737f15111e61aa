/*
 * Collects details of a Windows host, local or remote, from instance lists fetched through
 * Internal.InternalEntity and from registry reads through StdRegProvProxy. Get builds a Host from
 * two separate queries: network ports and disk drives. GetHostPort joins network adapters to their
 * IP configurations through a settings association, keeps only IPv4-bound ones and reads each
 * one's addresses twice, from the configuration and from the registry, before appending iSCSI
 * initiator and Fibre Channel ports. GetHostDiskDrive nests drives, partitions and logical disks
 * by matching indexes and association paths. GetHostPendingReboot checks reboot markers in a fixed
 * order and reports the first one found.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace EvveVex.SmartDeployment.Actions
{
    [System.Obsolete("Deprecated")]
    public class HostContext
    {
        /// <summary>
        /// The protected constructor stops callers from creating instances; every member of the
        /// class is static.
        /// </summary>
        protected HostContext() { }

        /// <summary>
        /// Returns an object with the details of the local host.
        /// </summary>
        /// <returns>A <see cref="Host"/> instance that represents information about the local host.</returns>
        public static Host Get()
        {
            // Passes null as the host name, and through the next overload a null credential, so
            // the helpers below receive null for both.
            return Get(null);
        }

        /// <summary>
        /// Returns an object with the details of a remote host.
        /// </summary>
        /// <param name="hostName">The value from the WMI DNSHostName of the host computer, such as a NetBIOS, IPv4 , or IPv6 address</param>
        /// <returns>A <see cref="Host"/> instance that represents information about the remote host.</returns>
        public static Host Get(string hostName)
        {
            return Get(hostName, null);
        }

        /// <summary>
        /// Returns an object with the details of a remote host.
        /// </summary>
        /// <param name="hostName">The value from the WMI DNSHostName of the host computer, such as a NetBIOS, IPv4 , or IPv6 address</param>
        /// <param name="credential">Credentials to connect to the remote host</param>
        /// <returns>A <see cref="Host"/> instance that represents information about the remote host.</returns>
        public static Host Get(string hostName, NetworkCredential credential)
        {
            // Ports and disks are two independent queries against the same host; if either one
            // throws, no Host is built.
            var ports = GetHostPort(hostName, credential);
            var disks = GetHostDiskDrive(hostName, credential);
            return new Host(hostName, ports, disks);
        }


        /// <summary>
        /// Results come in a fixed order: adapter-based iSCSI ports first, then iSCSI initiator
        /// ports, then Fibre Channel ports.
        /// </summary>
        public static IEnumerable<IHostPort> GetHostPort(string hostName, NetworkCredential credential)
        {
            // These two lists are only projected when the caller enumerates the result, because
            // Select and Concat below are deferred.
            var fibrePorts = Internal.InternalEntity.GetInstanceList<Internal.FibrePort>(hostName, credential);
            var initiatorPorts = Internal.InternalEntity.GetInstanceList<Internal.iSCSIInitiator>(hostName, credential);
            var portList = new List<iSCSIPort>();

            // Keeps adapters that are both physical and enabled; this sequence is walked once by
            // the loop, so it is not copied into a list.
            var networkAdapters =
                Internal.InternalEntity
                    .GetInstanceList<Internal.NetworkAdapter>(hostName, credential)
                    .Where(a => a.PhysicalAdapter && a.NetEnabled);
            // Only configurations with IP enabled can be matched, and the list is materialised
            // because it is searched once per adapter.
            var networkAdapterConfigurations =
                Internal.InternalEntity
                    .GetInstanceList<Internal.NetworkAdapterConfiguration>(hostName, credential)
                    .Where(c => c.IpEnabled)
                    .ToList();
            // Association rows link an adapter path (Element) to a configuration path (Setting);
            // they are searched once per adapter, hence ToList.
            var networkAdapterSettings =
                Internal.InternalEntity
                    .GetInstanceList<Internal.NetworkAdapterSetting>(hostName, credential)
                    .ToList();
            foreach (var adapter in networkAdapters)
            {
                // Paths are compared case-insensitively and only the first matching association is
                // used; an adapter with no association gets no port.
                var configRef = networkAdapterSettings.FirstOrDefault(s => s.Element.Equals(adapter.Path, System.StringComparison.OrdinalIgnoreCase));
                if (configRef != null)
                {
                    var config = networkAdapterConfigurations.FirstOrDefault(c => c.Path.Equals(configRef.Setting, System.StringComparison.OrdinalIgnoreCase));
                    // A port is produced only when a configuration was found and its SettingId
                    // appears in the TCP/IP Bind list; IsIpv4HostPort opens its own registry proxy
                    // for each check.
                    if ((config != null) && IsIpv4HostPort(hostName, credential, config.SettingId))
                    {
                        // A new registry proxy is created for each matching adapter.
                        var regProv = StdRegProvProxy.Create(hostName, credential);
                        // The registry key for this interface is the Interfaces key with the
                        // configuration's SettingId appended as a subkey.
                        var path = $"{@"SYSTEM\CurrentControlSet\services\Tcpip\Parameters\Interfaces"}\\{config.SettingId}";

                        // The four arrays hold address, subnet mask, gateway and name server, in
                        // that order; they start empty so a missing registry value yields an empty
                        // address array rather than null.
                        var regIPv4ip1 = new string[] { };
                        var regIPv4ip2 = new string[] { };
                        var regIPv4ip3 = new string[] { };
                        var regIPv4ip4 = new string[] { };
                        var dhcp = config.DhcpEnabled;
                        System.Func<string, string[]> split = (string list) => list.Split(new char[2] { ' ', ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                        // IPAddress.Parse throws FormatException on any entry that is not an
                        // address, which fails the whole GetHostPort call.
                        System.Func<IEnumerable<string>, IPAddress[]> parse = (IEnumerable<string> list) => list.Select(IPAddress.Parse).ToArray();
                        // Value names are read once and checked case-insensitively before each
                        // read, so only values that exist are fetched.
                        var valueNames = regProv.EnumValues(path);
                        // With DHCP the address and mask are read from the Dhcp-prefixed string
                        // values and split; otherwise they are read as multi-string values.
                        if (config.DhcpEnabled)
                        {
                            if (valueNames.Contains("DhcpIPAddress", System.StringComparer.OrdinalIgnoreCase))
                            {
                                regIPv4ip1 = split(regProv.GetStringValue(path, "DhcpIPAddress"));
                            }
                            if (valueNames.Contains("DhcpSubnetMask", System.StringComparer.OrdinalIgnoreCase))
                                regIPv4ip2 = split(regProv.GetStringValue(path, "DhcpSubnetMask"));
                        }
                        else
                        {
                            if (valueNames.Contains("IPAddress", System.StringComparer.OrdinalIgnoreCase))
                            {
                                regIPv4ip1 = regProv.GetMultiStringValue(path, "IPAddress");
                            }
                            if (valueNames.Contains("SubnetMask", System.StringComparer.OrdinalIgnoreCase))
                                regIPv4ip2 = regProv.GetMultiStringValue(path, "SubnetMask");
                        }
                        // The gateway value name is "DhcpDefaultGateway" when DHCP is on and
                        // "DefaultGateway" otherwise; both are read as multi-string values.
                        var valueName = $"{(dhcp ? "Dhcp" : "")}{"DefaultGateway"}";
                        if (valueNames.Contains(valueName, System.StringComparer.OrdinalIgnoreCase))
                            regIPv4ip3 = regProv.GetMultiStringValue(path, valueName);

                        // The name-server value is "DhcpNameServer" or "NameServer" in the same
                        // way, but is read as a single string and split.
                        valueName = $"{(dhcp ? "Dhcp" : "")}{"NameServer"}";
                        if (valueNames.Contains(valueName, System.StringComparer.OrdinalIgnoreCase))
                            regIPv4ip4 = split(regProv.GetStringValue(path, valueName));

                        // Built from the registry values; it is passed to iSCSIPort as its second
                        // configuration.
                        var regIPv4 = new iSCSIPortConfig(config.Index, config.DhcpEnabled, parse(regIPv4ip1), parse(regIPv4ip2), parse(regIPv4ip3), parse(regIPv4ip4));
                        // Built from the configuration's own address properties; it becomes the
                        // port's main Config.
                        var ipv4 = new iSCSIPortConfig(config.Index, config.DhcpEnabled, config.IpAddress, config.IpSubnet, config.DefaultGateway, config.DnsServer);
                        // The port's Name is the adapter's NetConnectionId, and the adapter's Name
                        // becomes the port's Description.
                        var port = new iSCSIPort(adapter.NetConnectionId, adapter.Name, adapter.DeviceId, adapter.Index, adapter.MacAddress, ipv4, regIPv4);
                        portList.Add(port);
                    }
                }
            }


            return portList.Concat<IHostPort>(initiatorPorts.Select(p => new iSCSIInitiatorPort(p.NodeName)))
                .Concat(fibrePorts.Select(p => new FCPort(p.Attributes.PortNameData)));
        }

        /// <summary>
        /// Each drive gets the partitions whose DiskIndex equals its Index. Each partition gets the
        /// logical disks that the association rows link to its path. A drive with no partitions, or
        /// a partition with no volumes, gets an empty list.
        /// </summary>
        public static IEnumerable<DiskDrive> GetHostDiskDrive(string hostName, NetworkCredential credential)
        {
            var diskDrives = Internal.InternalEntity.GetInstanceList<Internal.DiskDrive>(hostName, credential);
            // Partitions, logical disks and associations are materialised because they are
            // searched inside the nested loops.
            var partitions = Internal.InternalEntity.GetInstanceList<Internal.DiskPartition>(hostName, credential).ToList();
            var logicalDisks = Internal.InternalEntity.GetInstanceList<Internal.LogicalDisk>(hostName, credential).ToList();
            var logicalDiskToPartitions = Internal.InternalEntity.GetInstanceList<Internal.LogicalDiskToPartition>(hostName, credential).ToList();
            var diskList = new List<DiskDrive>();
            foreach (var diskDrive in diskDrives)
            {
                var partitionList = new List<DiskPartition>();
                foreach (var partition in partitions.Where(p => p.DiskIndex == diskDrive.Index))
                {
                    //Build LogicalDisk
                    var partitionRef = partition;
                    var volumeList = new List<LogicalDisk>();
                    // An association's Antecedent is a partition path, compared
                    // case-insensitively.
                    foreach (var volumeRef in logicalDiskToPartitions.Where(i => i.Antecedent.Equals(partitionRef.Path, System.StringComparison.OrdinalIgnoreCase)))
                    {
                        // First throws InvalidOperationException if an association's Dependent
                        // names a logical disk that is not in the fetched list.
                        var volume = logicalDisks.First(v => volumeRef.Dependent.Equals(v.Path, System.StringComparison.OrdinalIgnoreCase));
                        var disk = new LogicalDisk(volume.DeviceId, volume.Name, volume.Description,
                            volume.PnpDeviceId, volume.VolumeName, volume.VolumeSerialNumber);
                        volumeList.Add(disk);
                    }
                    //Build Partition
                    var p = new DiskPartition(partition.DeviceId, partition.Name, partition.Description,
                        partition.PnpDeviceId, partition.Index, partition.DiskIndex, volumeList);
                    partitionList.Add(p);
                }
                //Build DiskDrive
                var d = new DiskDrive(diskDrive.DeviceId, diskDrive.Name, diskDrive.Description,
                    diskDrive.PnpDeviceId, diskDrive.Index, diskDrive.SerialNumber, diskDrive.Signature,
                    partitionList);
                diskList.Add(d);

            }
            // Drives are returned in the order their instance list yields them.
            return diskList;
        }

        /// <summary>
        /// Names the first reboot marker GetHostPendingReboot finds; NoPendingReboot means no check
        /// matched.
        /// </summary>
        public enum PendingRebootResponse
        {
            NoPendingReboot,
            PendingFileRenameOperations,
            PendingFileRenameOperations2,
            UpdateExeVolatile,
            ComponentBasedServicingRebootPending,
            ComponentBasedServicingRebootInProgress,
            AutoUpdateRebootRequired,
            AutoUpdatePostRebootReporting,
            ServerManagerCurrentRebootAttempts,
            RunOnceDvdRebootSignal,
            NetlogonAvoidSpnSet,
            NetlogonJoinDomain,
            ControlActiveComputerName
        }

        /// <summary>
        /// Registry key paths paired with the value or subkey names that GetHostPendingReboot looks
        /// for.
        /// </summary>
        private static class RegistryNames
        {
            public const string SessionManager = @"SYSTEM\CurrentControlSet\Control\Session Manager";
            public const string SessionManagerPendingFileRenameOperations = "PendingFileRenameOperations";
            public const string SessionManagerPendingFileRenameOperations2 = "PendingFileRenameOperations2";
            public const string Updates = @"SOFTWARE\Microsoft\Updates";
            public const string UpdatesUpdateExeVolatile = "UpdateExeVolatile";
            public const string RunOnce = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
            public const string RunOnceDvdRebootSignal = "DVDRebootSignal";
            public const string Netlogon = @"SYSTEM\CurrentControlSet\Services\Netlogon";
            public const string NetlogonJoinDomain = "JoinDomain";
            public const string NetlogonAvoidSpnSet = "AvoidSpnSet";
            public const string ComponentBasedServicing = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing";
            public const string ComponentBasedServicingRebootPending = "RebootPending";
            public const string ComponentBasedServicingRebootInProgress = "RebootInProgress";
            public const string WindowsUpdateAutoUpdate = @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update";
            public const string WindowsUpdateAutoUpdateRebootRequired = "RebootRequired";
            public const string WindowsUpdateAutoUpdatePostRebootReporting = "PostRebootReporting";
            public const string ServerManager = @"SOFTWARE\Microsoft\ServerManager";
            public const string ServerManagerCurrentRebootAttempts = "CurrentRebootAttempts";
            public const string Control = @"SYSTEM\CurrentControlSet\Control";
            public const string ControlComputerName = "ComputerName";
            public const string ControlActiveComputerName = "ActiveComputerName";
        }

        /// <summary>
        /// Checks run in a fixed order and only the first hit is returned. The first three need a
        /// value to be present, then some need a subkey to exist, then some need only a value name
        /// to exist. The final check compares the ComputerName values under the ActiveComputerName
        /// and ComputerName subkeys with ordinal string inequality, so "HOSTA" against "HOSTB", or
        /// even "hosta" against "HOSTA", reports ControlActiveComputerName.
        /// </summary>
        public static HostContext.PendingRebootResponse GetHostPendingReboot(string hostName, NetworkCredential credential)
        {
            var retVal = HostContext.PendingRebootResponse.NoPendingReboot;

            // One proxy serves every check in this call.
            var regProv = StdRegProvProxy.Create(hostName, credential);
            // For the CBS, Auto Update and ServerManager entries, the name is checked as a subkey
            // of the path, through TestRegistryPathExist, not as a value.
            if (TestRegistryValueNotNull(regProv, HostContext.RegistryNames.SessionManager, HostContext.RegistryNames.SessionManagerPendingFileRenameOperations))
                retVal = HostContext.PendingRebootResponse.PendingFileRenameOperations;
            else if (TestRegistryValueNotNull(regProv, HostContext.RegistryNames.SessionManager, HostContext.RegistryNames.SessionManagerPendingFileRenameOperations2))
                retVal = HostContext.PendingRebootResponse.PendingFileRenameOperations2;
            else if (TestRegistryValueNotNull(regProv, HostContext.RegistryNames.Updates, HostContext.RegistryNames.UpdatesUpdateExeVolatile))
                retVal = HostContext.PendingRebootResponse.UpdateExeVolatile;
            else if (TestRegistryPathExist(regProv, HostContext.RegistryNames.ComponentBasedServicing, HostContext.RegistryNames.ComponentBasedServicingRebootPending))
                retVal = HostContext.PendingRebootResponse.ComponentBasedServicingRebootPending;
            else if (TestRegistryPathExist(regProv, HostContext.RegistryNames.ComponentBasedServicing, HostContext.RegistryNames.ComponentBasedServicingRebootInProgress))
                retVal = HostContext.PendingRebootResponse.ComponentBasedServicingRebootInProgress;
            else if (TestRegistryPathExist(regProv, HostContext.RegistryNames.WindowsUpdateAutoUpdate, HostContext.RegistryNames.WindowsUpdateAutoUpdateRebootRequired))
                retVal = HostContext.PendingRebootResponse.AutoUpdateRebootRequired;
            else if (TestRegistryPathExist(regProv, HostContext.RegistryNames.WindowsUpdateAutoUpdate, HostContext.RegistryNames.WindowsUpdateAutoUpdatePostRebootReporting))
                retVal = HostContext.PendingRebootResponse.AutoUpdatePostRebootReporting;
            else if (TestRegistryPathExist(regProv, HostContext.RegistryNames.ServerManager, HostContext.RegistryNames.ServerManagerCurrentRebootAttempts))
                retVal = HostContext.PendingRebootResponse.ServerManagerCurrentRebootAttempts;
            else if (TestRegistryValueExist(regProv, HostContext.RegistryNames.RunOnce, HostContext.RegistryNames.RunOnceDvdRebootSignal))
                retVal = HostContext.PendingRebootResponse.RunOnceDvdRebootSignal;
            else if (TestRegistryValueExist(regProv, HostContext.RegistryNames.Netlogon, HostContext.RegistryNames.NetlogonAvoidSpnSet))
                retVal = HostContext.PendingRebootResponse.NetlogonAvoidSpnSet;
            else if (TestRegistryValueExist(regProv, HostContext.RegistryNames.Netlogon, HostContext.RegistryNames.NetlogonJoinDomain))
                retVal = HostContext.PendingRebootResponse.NetlogonJoinDomain;
            else if (TestRegistryValueExist(regProv, $@"{HostContext.RegistryNames.Control}\{HostContext.RegistryNames.ControlComputerName}\{HostContext.RegistryNames.ControlActiveComputerName}", HostContext.RegistryNames.ControlComputerName)
                && TestRegistryValueExist(regProv, $@"{HostContext.RegistryNames.Control}\{HostContext.RegistryNames.ControlComputerName}\{HostContext.RegistryNames.ControlComputerName}", HostContext.RegistryNames.ControlComputerName)
                && GetRegistryValue(regProv, $@"{HostContext.RegistryNames.Control}\{HostContext.RegistryNames.ControlComputerName}\{HostContext.RegistryNames.ControlComputerName}", HostContext.RegistryNames.ControlComputerName) !=
                GetRegistryValue(regProv, $@"{HostContext.RegistryNames.Control}\{HostContext.RegistryNames.ControlComputerName}\{HostContext.RegistryNames.ControlActiveComputerName}", HostContext.RegistryNames.ControlComputerName))
                retVal = HostContext.PendingRebootResponse.ControlActiveComputerName;

            return retVal;
        }

        /// <summary>
        /// Walks the path from the top by recursion, checking each segment is a subkey of its
        /// parent, then checks that name is a subkey of path. For path "A\B\C" with name "D", it
        /// checks that A has B, A\B has C and A\B\C has D. The first segment itself is never
        /// checked. All comparisons are case-insensitive.
        /// </summary>
        private static bool TestRegistryPathExist(StdRegProvProxy stdRegProv, string path, string name)
        {
            var segments = path.Split(new char[] { '\\' });
            if (segments.Length > 1)
            {
                if (!TestRegistryPathExist(
                                    stdRegProv,
                                    string.Join(@"\", segments.Take(segments.Length - 1)),
                                    segments.Last()))
                    return false;
            }
            // With an empty name, only the parent chain is verified.
            if (string.IsNullOrEmpty(name))
                return true;
            return stdRegProv.EnumKey(path).Contains(name, System.StringComparer.OrdinalIgnoreCase);
        }

        private static bool TestRegistryValueExist(StdRegProvProxy stdRegProv, string path, string name)
        {
            // The key must exist before its value names are listed.
            if (!TestRegistryPathExist(stdRegProv, path, string.Empty))
                return false;
            // Value names are matched case-insensitively.
            return stdRegProv.EnumValues(path).Contains(name, System.StringComparer.OrdinalIgnoreCase);
        }

        private static bool TestRegistryValueNotNull(StdRegProvProxy stdRegProv, string path, string name)
        {
            // Any existing value counts as not null, including types GetRegistryValue turns into
            // an empty string.
            return GetRegistryValue(stdRegProv, path, name) != null;
        }

        private static bool TestRegistryKeyHaveSubkeys(StdRegProvProxy stdRegProv, string path, string name)
        {
            if (!TestRegistryPathExist(stdRegProv, path, name))
                return false;
            var keys = stdRegProv.EnumKey($@"{path}\{name}");
            if ((keys == null) || !keys.Any())
                return false;
            return true;
        }

        /// <summary>
        /// Returns null only when the value is missing. String and expand-string values are
        /// returned as read, multi-string entries are joined with Environment.NewLine, and every
        /// other type gives an empty string.
        /// </summary>
        private static string GetRegistryValue(StdRegProvProxy stdRegProv, string path, string name)
        {
            if (!TestRegistryValueExist(stdRegProv, path, name))
                return null;
            var valueKind = stdRegProv.EnumTypedValues(path)[name];
            switch (valueKind)
            {
                case Microsoft.Win32.RegistryValueKind.String:
                    return stdRegProv.GetStringValue(path, name);
                case Microsoft.Win32.RegistryValueKind.ExpandString:
                    return stdRegProv.GetExpandStringValue(path, name);
                case Microsoft.Win32.RegistryValueKind.MultiString:
                    return string.Join(System.Environment.NewLine, stdRegProv.GetMultiStringValue(path, name));
                default:
                    return string.Empty;
            }
        }


        private static bool IsIpv4HostPort(string hostName, NetworkCredential credential, string portId)
        {
            var regProv = StdRegProvProxy.Create(hostName, credential);
            // Matches when any Bind entry contains portId as a case-insensitive substring.
            return regProv.GetMultiStringValue(@"SYSTEM\CurrentControlSet\services\Tcpip\Linkage", "Bind").Any(b => b.IndexOf(portId, System.StringComparison.OrdinalIgnoreCase) != -1);
        }
    }
}
