/*
 * Declares enums, string constants, interfaces and two event-handler delegates shared by the
 * deployment actions, spread over several namespaces, with no logic of their own. Most enums pin
 * explicit numbers, some with gaps, negative members or aliases. Converting an int, or another
 * enum's value, only lands on a named member when the numbers match exactly. The zero default is a
 * real member in some types and no member at all in others, so an unset field can read as a state.
 */
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Management;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Actions.Internal;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Actions.Validation;
using System;
using System.ComponentModel;

namespace EvveVex.SmartDeployment.Actions
{
    public enum DcsxState: int
    {
        Unknown = 0,
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }
    /// <summary>
    /// Uses the same 0 to 7 range as DcsxState, but the two are separate types. A value of 4 means
    /// Running there and PredFail here, so casting between them compares numbers only.
    /// </summary>
    public enum DcsxStatus : int
    {
        Unknown = 0,
        Ok = 1,
        Error = 2,
        Degraded = 3,
        PredFail = 4,
        Starting = 5,
        Stopping = 6,
        Service = 7
    }
    /// <summary>
    /// No member is 0, so default(ClusterGroupType) prints as 0 rather than a name. Numbers jump
    /// from 2 to 100, skip 113 and end at Unknown 9999.
    /// </summary>
    public enum ClusterGroupType
    {
        Cluster = 1,
        Storage = 2,
        FileServer = 100,
        PrintServer = 101,
        DhcpServer = 102,
        Dtc = 103,
        Msmq = 104,
        Wins = 105,
        StandAloneDfs = 106,
        GenericApplication = 107,
        GenericService = 108,
        GenericScript = 109,
        IscsiNameService = 110,
        VirtualMachine = 111,
        TsSessionBroker = 112,
        ScaleOutFileServer = 114,
        Unknown = 9999
    }
    public enum ClusterGroupState
    {
        /// <summary>
        /// StateUnknown is -1, so the zero default of this type is Online, not unknown; unknown has
        /// to be assigned explicitly.
        /// </summary>
        StateUnknown = -1,
        Online = 0,
        Offline = 1,
        Failed = 2,
        PartialOnline = 3,
        Pending = 4,
    }
    public enum ClusterResuorceState
    {
        /// <summary>
        /// As in ClusterGroupState, the zero default is a real state, here Inherited. OnlinePending
        /// and OfflinePending are numerically Pending plus 1 and plus 2.
        /// </summary>
        StateUnknown = -1,
        Inherited = 0,
        Initializing = 1,
        Online = 2,
        Offline = 3,
        Failed = 4,
        Pending = 128, // 0x00000080
        OnlinePending = 129, // 0x00000081
        OfflinePending = 130, // 0x00000082
    }
    /// <summary>
    /// Numbers rise with severity, so the numeric maximum of several results is the worst one:
    /// Warning (1) and Failed (2) give Failed.
    /// </summary>
    public enum AggregateResult : int
    {
        Passed = 0,
        Warning = 1,
        Failed = 2,
    }
    public enum PortType: int
    {
        Unknown = 0,
        FC = 1,
        iSCSI = 2,
        iSCSIInitiator = 3,
    }
    /// <summary>
    /// The two key paths carry no hive prefix and use doubled backslashes as C# escapes. The value
    /// names come in static and Dhcp-prefixed pairs, such as IPAddress and DhcpIPAddress.
    /// </summary>
    public static class __RegIPv4
    {
        public const string TcpipLinkageRegKey = "SYSTEM\\CurrentControlSet\\services\\Tcpip\\Linkage";
        public const string BindRegValue = "Bind";
        public const string TcpipInterfaceRegKey = "SYSTEM\\CurrentControlSet\\services\\Tcpip\\Parameters\\Interfaces";
        public const string DhcpPrefix = "Dhcp";
        public const string IPAddressRegValue = "IPAddress";
        public const string SubnetMaskRegValue = "SubnetMask";
        public const string DefaultGatewayRegValue = "DefaultGateway";
        public const string NameServerRegValue = "NameServer";
        public const string DhcpIPAddressRegValue = "DhcpIPAddress";
        public const string DhcpSubnetMaskRegValue = "DhcpSubnetMask";
        public const string DhcpDefaultGatewayRegValue = "DhcpDefaultGateway";
        public const string DhcpNameServerRegValue = "DhcpNameServer";
    }

    /// <summary>
    /// Implicitly numbered 0, 1, 2, so ClusterRole.FileServer is 0 while
    /// ClusterGroupType.FileServer is 100. Converting between the two must go by name, not by cast.
    /// </summary>
    public enum ClusterRole
    {
        FileServer,
        VirtualMachine,
        ScaleOutFileServer,
    }

    public enum SharedVolumeState
    {
        NoFaults = 0,
        NoDirectIO = 1,
        NoAccess = 2,
        Maintenance = 4, // 0x00000004
    }

    public enum Edition : int
    {
        Undefined = 0,
        Enterprise = 4,
        Standard = 7,
        StandardCore = 13,
        StandardEvaluation = 79,
        Datacenter = 8,
        DatacenterCore = 12,
        DatacenterEvaluation = 80,
        EnterpriseServer = 10,
        EnterpriseCore = 14,
        EnterpriseEvaluation = 72,
        Essentials = 50,
        HyperV = 42,
    }

    public enum QuorumType : int
    {
        NodeMajority = 1,
        NodeAndFileShareMajority = 2,
        NodeAndDiskMajority = 3,
        NoMajority = 4,
    }

    /// <summary>
    /// Each member is a distinct power of two, so flags combine with | and are tested with &amp;:
    /// Completed with HasWarnings is 1 | 8 = 9. Without a Flags attribute, ToString on 9 gives "9",
    /// not member names, and 32 has no member.
    /// </summary>
    public enum ValidationStatusBitMask : int
    {
        None = 0,
        ClusterValidation_Completed = 1,
        ClusterValidation_HasUnSelectedTests = 2,
        ClusterValidation_HasFailures = 4,
        ClusterValidation_HasWarnings = 8,
        ClusterValidation_Cancelled = 16, // 0x00000010
        ClusterValidation_HasInApplicableTests = 64, // 0x00000040
    }

    public delegate void SemiAsyncExceptionEventHandler(object sender, SemiAsyncExceptionEventArgs e);
    public delegate void SemiAsyncEventArrivedEventHandler(object sender, SemiAsyncEventArrivedEventArgs e);
}
namespace EvveVex.SmartDeployment.Actions.Installation
{
    public enum ShowWindow: int
    {
        Hide = 0,
        Normal = 1,
    }
}
namespace EvveVex.SmartDeployment.Actions.SqlServer
{
    /// <summary>
    /// Lowercase names make ToString return the role text as written. The @ lets the keyword public
    /// be a member name, and its ToString is "public" without the @.
    /// </summary>
    public enum SqlServerSrvRole
    {
        sysadmin,
        serveradmin,
        dbcreator,
        setupadmin,
        bulkadmin,
        securityadmin,
        diskadmin,
        @public,
        processadmin,
    }
}
namespace EvveVex.SmartDeployment.Actions.Validation
{
    public enum NicState
    {
        Ok = 0,
        Disabled = 1,
        IpDisabled = 2,
        NotConnected = 3,
        MediaDisconnected = 4,
    }
}
namespace EvveVex.SmartDeployment.Actions.Internal
{
    public enum NetworkProtocolName
    {
        Unknown,
        TcpIpv4,
        TcpIpv6
    }
    public interface IInternalEntity
    {
        string Path { get; }
        string Class { get; }
        string Namespace { get; }
    }
    public enum DiskIdType
    {
        Mbr,
        Gpt
    }
}
namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    /// <summary>
    /// WindowsServer2019 to WindowsServer2025 alias Server2019 to Server2025 (1 to 3), so either
    /// name parses to the same value and compares equal. ToString on such a value may return either
    /// name, and Enum.GetValues lists those numbers twice. Use the Description attribute for
    /// display text.
    /// </summary>
    public enum KnownWindowsVersion
    {
        [Description("Windows Server 2016")]
        Server2016,
        [Description("Windows Server 2019")]
        Server2019,
        [Description("Windows Server 2022")]
        Server2022,
        [Description("Windows Server 2025")]
        Server2025,
        // The names the wizard uses for the same versions.
        [Description("Windows Server 2019")]
        WindowsServer2019 = Server2019,
        [Description("Windows Server 2022")]
        WindowsServer2022 = Server2022,
        [Description("Windows Server 2025")]
        WindowsServer2025 = Server2025
    }
    public enum OperatingSystemType
    {
        [Description("Desktop Experience")]
        DesktopExperience,
        [Description("Core")]
        Core,
        // The names the wizard uses for the same editions.
        [Description("Desktop Experience")]
        Full = DesktopExperience,
        [Description("Core")]
        WindowsCore = Core
    }
}
namespace EvveVex.SmartDeployment.Actions
{
    public interface IHostPort
    {
        string Name { get; }
        PortType PortType { get; }
        string __PhysicalName { get; }
    }
    public interface IClusterDisk 
    {
        string Id { get; }
        string GptGuid { get; }
        Int64 Signature { get; }
    }
}
namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common
{
    public static class ProxmoxContentType
    {
        public const string Backup = "backup";
        public const string DiskImage = "images";
        public const string ContainerTemplate = "vztmpl";
        public const string Snippets = "snippets";
        public const string Relationship = "relation";
        public const string RootDir = "rootdir";
        public const string IsoImages = "iso";
        public const string Unknown = "unknown";
    }
    /// <summary>
    /// Lowercase members with unknown at 0 as the default. ToString yields lowercase text, and
    /// Enum.Parse without ignoreCase accepts only lowercase input.
    /// </summary>
    public enum ProxmoxNodeStatus
    {
        unknown,
        online,
        offline
    }

    public static class ProxmoxNetworkType
    {
        public const string AdapterType = "eth";
        public const string BridgeType = "bridge";
    }

    public static class ProxmoxDiskHealthType
    {
        public const string DiskOkType = "OK";
        public const string DiskPassedType = "PASSED";
    }
}
