// Stand-in for the data contracts of the storage server's SDK (EvveVex.Executive): only the types and
// members Smart Deployment reads or sets.
using System;
using EvveVex.Executive.Scsi;

namespace EvveVex.Executive
{
    #region Base types

    /// <summary>
    /// An object of the storage server, known by its id.
    /// </summary>
    public class Identifiable
    {
        public string Id { get; set; }
    }

    /// <summary>
    /// A size in bytes.
    /// </summary>
    public class DataSize : IComparable<DataSize>, IComparable
    {
        public static readonly DataSize Zero = new DataSize(0);

        public DataSize() { }

        public DataSize(ulong value) { Value = value; }

        public ulong Value { get; set; }

        public int CompareTo(DataSize other) => other is null ? 1 : Value.CompareTo(other.Value);

        public int CompareTo(object obj) => CompareTo(obj as DataSize);

        public override bool Equals(object obj) => obj is DataSize other && other.Value == Value;

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString();

        public static explicit operator ulong(DataSize size) => size.Value;

        public static bool operator ==(DataSize a, DataSize b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(DataSize a, DataSize b) => !(a == b);

        public static bool operator <(DataSize a, DataSize b) => a.Value < b.Value;

        public static bool operator >(DataSize a, DataSize b) => a.Value > b.Value;

        public static ulong operator /(DataSize a, DataSize b) => a.Value / b.Value;
    }

    /// <summary>
    /// The detail of a fault the storage server returns.
    /// </summary>
    public class ExecutiveError
    {
        public ExecutiveStatus Status { get; set; }
        public string ErrorType { get; set; }
        public string Message { get; set; }
    }

    public enum ExecutiveStatus
    {
        OBJECT_NOT_FOUND = 1,
        INVALID_PARAMETER = 2,
        OBJECT_ALREADY_EXISTS = 3,
        SERVER_OFFLINE = 4,
        INSUFFICIENT_SPACE = 5,
        USER_LACKING_RIGHTS = 21
    }

    public class VersionData
    {
        public ProductVersionData ProductVersion { get; set; }
    }

    public class ProductVersionData
    {
        public string Build { get; set; }
    }

    /// <summary>
    /// A long operation the server runs; its result is taken with the matching Complete call.
    /// </summary>
    public class OperationData : Identifiable
    {
        public string Caption { get; set; }
        public bool Finished { get; set; }
    }

    #endregion

    #region Servers and clients

    public enum ServerState
    {
        Online = 1,
        Offline = 2,
        ONLINE = Online,
        OFFLINE = Offline
    }

    public enum SupportServiceState
    {
        Off = 0,
        Collecting = 1
    }

    public enum TelemetrySetting
    {
        Off = 0,
        On = 1
    }

    public class ServerHostData : Identifiable
    {
        public string HostName { get; set; }
        public string GroupId { get; set; }
        public ServerState State { get; set; }
        public SupportServiceState SupportState { get; set; }
        public DataSize CacheSize { get; set; }
        public string BackupStorageFolder { get; set; }
        public string InstallPath { get; set; }
        public string HypervisorHostId { get; set; }
        public string ProductBuild { get; set; }
        public string ProductName { get; set; }
        public string ProductType { get; set; }
        public string[] IpAddresses { get; set; }
    }

    public class ServerHostGroupData : Identifiable
    {
        public string Alias { get; set; }
        public string Description { get; set; }
        public bool OurGroup { get; set; }
        public uint RecoverySpeed { get; set; }
        public string SupportBundleRelayAddress { get; set; }
        public int SelfHealingDelay { get; set; }
        public string Telemetry { get; set; }
        public uint CrashRecoveryCount { get; set; }
        public bool CyberResiliencyModeEnabled { get; set; }
        public string DefaultServerLocalityId { get; set; }
        public bool SystemManagedMirroringEnabled { get; set; }
    }

    public class PartnershipData : Identifiable
    {
        public string GroupId { get; set; }
        public string[] HostAddresses { get; set; }
    }

    public enum ClientMachineType
    {
        Windows = 0,
        Vmware = 1
    }

    public enum PathPolicy
    {
        None = 0,
        Single = 1,
        AsymmetricalAluaOnly = 2
    }

    public class ClientHostData : Identifiable
    {
        public string HostName { get; set; }
        public string Description { get; set; }
        public ClientMachineType Type { get; set; }
        public PathPolicy PathPolicy { get; set; }
        public bool AluaSupport { get; set; }
        public bool MpioCapable { get; set; }
        public string[] PreferredServerIds { get; set; }
    }

    #endregion

    #region Users and roles

    public enum ReplicationPrivileges
    {
        None = 0,
        Grant = 1
    }

    public struct PrivilegeSet
    {
        public static PrivilegeSet Empty => new PrivilegeSet();

        public ReplicationPrivileges Replications { get; set; }
    }

    public class RoleData : Identifiable
    {
        public string Alias { get; set; }
        public string Description { get; set; }
        public PrivilegeSet Privileges { get; set; }
    }

    public class UserData : Identifiable
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string EmailAddress { get; set; }
        public string[] RoleIds { get; set; }
    }

    #endregion

    #region Disks and pools

    public enum PhysicalDiskStatus
    {
        Online = 0,
        Healthy = 1,
        FailoverReserve = 2,
        Ignored = 3,
        PinnedOnline = 4,
        PinnedOnlineInteractive = 5
    }

    public enum PresenceStatus
    {
        Present = 0,
        NotPresent = 1
    }

    public enum DiskType
    {
        Main = 0
    }

    public class ScsiInquiryData
    {
        public string Serial { get; set; }
    }

    public class PhysicalDiskData : Identifiable
    {
        public string HostId { get; set; }
        public DataSize Size { get; set; }
        public DataSize SectorSize { get; set; }
        public PhysicalDiskStatus DiskStatus { get; set; }
        public PresenceStatus PresenceStatus { get; set; }
        public DiskType Type { get; set; }
        public bool InUse { get; set; }
        public bool IsBootDisk { get; set; }
        public bool Partitioned { get; set; }
        public bool Protected { get; set; }
        public string PoolMemberId { get; set; }
        public int DiskIndex { get; set; }
        public ScsiInquiryData InquiryData { get; set; }
    }

    /// <summary>
    /// A virtual disk of the server group as a disk of the host it is served to.
    /// </summary>
    public class EvveVexDiskData : PhysicalDiskData
    {
        public string VirtualDiskId { get; set; }
        public string SystemName { get; set; }
    }

    public enum DiskPoolStatus
    {
        Running = 0,
        Foreign = 1
    }

    public class DiskPoolData : Identifiable
    {
        public string ServerId { get; set; }
        public string Alias { get; set; }
        public string Description { get; set; }
        public DataSize SectorSize { get; set; }
        public DataSize ChunkSize { get; set; }
        public DiskPoolStatus PoolStatus { get; set; }
        public string SharedPoolId { get; set; }
    }

    public class SharedDiskPoolData : Identifiable
    {
        public string Alias { get; set; }
    }

    public enum PoolVolumeType
    {
        Single = 0,
        OnDemandDevice = 1
    }

    public class LogicalDiskData : Identifiable
    {
        public string ServerHostId { get; set; }
        public string VirtualDiskId { get; set; }
    }

    public class PoolLogicalDiskData : LogicalDiskData
    {
        public string PoolId { get; set; }
        public PoolVolumeType Type { get; set; }
        public DataSize Size { get; set; }
        public DataSize SectorSize { get; set; }
    }

    public enum VirtualDiskType
    {
        Standard = 0,
        NonMirrored = 1,
        Mirrored = 2,
        MultipathMirrored = 3,
        LocallyMirrored = 4,
        BYOD = 5,
        Primordial = 6
    }

    public enum VirtualDiskStatus
    {
        Online = 0,
        Offline = 1,
        RedundancyFailed = 2
    }

    /// <summary>
    /// The status of a virtual disk under the name the health checks use: healthy is online with every copy.
    /// </summary>
    public static class DiskStatus
    {
        public const VirtualDiskStatus Healthy = VirtualDiskStatus.Online;
    }

    public class VirtualDiskData : Identifiable
    {
        public string Alias { get; set; }
        public string Description { get; set; }
        public DataSize Size { get; set; }
        public DataSize SectorSize { get; set; }
        public VirtualDiskType Type { get; set; }
        public VirtualDiskStatus DiskStatus { get; set; }
        public string FirstHostId { get; set; }
        public string SecondHostId { get; set; }
        public string ScsiDeviceIdString { get; set; }
    }

    public class VirtualDiskTemplateData : Identifiable
    {
        public string Alias { get; set; }
        public string VirtualDiskAlias { get; set; }
        public VirtualDiskType VirtualDiskType { get; set; }
        public string FirstDiskPoolId { get; set; }
        public string SecondDiskPoolId { get; set; }
        public string DefaultSnapshotPoolId { get; set; }
        public bool UseRedundantMirrorMappings { get; set; }
    }

    public enum LicenseSettingState
    {
        Disabled = 0,
        Enabled = 1
    }

    public class AsyncReplicationData : Identifiable
    {
        public string Caption { get; set; }
        public string FirstServerId { get; set; }
        public string SecondServerId { get; set; }
        public string FirstVirtualDiskId { get; set; }
        public string SecondVirtualDiskId { get; set; }
        public bool IsActiveSide { get; set; }
        public LicenseSettingState AutoAsyncReplicationLicense { get; set; }
    }

    public enum SupportBundleType
    {
        FullBundle = 0
    }

    #endregion

    #region Ports, targets and logical units

    public class ScsiPortData : Identifiable
    {
        public string HostId { get; set; }
        public string PortName { get; set; }
        public ScsiPortType PortType { get; set; }
        public string Alias { get; set; }
        public string Description { get; set; }
        public string ExtendedCaption { get; set; }
    }

    /// <summary>
    /// The port roles under the names some callers use.
    /// </summary>
    public static class PortRoles
    {
        public const PortRole Target = PortRole.Target;
    }

    /// <summary>
    /// The server port roles under the names some callers use.
    /// </summary>
    public static class ServerScsiPortRole
    {
        public const PortRole Target = PortRole.Target;
    }

    public class ServerPortPropertiesData
    {
        public PortRole Role { get; set; }
    }

    public class ServeriScsiPortPropertiesData : ServerPortPropertiesData
    {
        public string NodeName { get; set; }
    }

    public class ServerScsiPortData : ScsiPortData
    {
        public string PhysicalName { get; set; }
        public PresenceStatus PresenceStatus { get; set; }
        public ServerPortPropertiesData ServerPortProperties { get; set; }
    }

    /// <summary>
    /// The iSCSI initiator of a server.
    /// </summary>
    public class ServerMSiScsiInitiatorData : ServerScsiPortData
    {
    }

    public class ServeriScsiPortData : ServerScsiPortData
    {
        public iScsiPortConfigInfo PortConfigInfo { get; set; }
        public iScsiPortStateInfo IScsiPortStateInfo { get; set; }
    }

    public class iScsiPortConfigInfo
    {
        public iScsiPortalConfigInfo[] PortalsConfig { get; set; }
    }

    public class iScsiPortalConfigInfo
    {
        public string Address { get; set; }
        public ushort TcpPort { get; set; }
    }

    public class iScsiPortStateInfo
    {
        public iScsiPortalStateInfo[] PortalsState { get; set; }
    }

    public class iScsiPortalStateInfo
    {
        public iSCSI.PortalState State { get; set; }
    }

    public class iScsiTargetData
    {
        public string InitiatorId { get; set; }
        public string TargetName { get; set; }
    }

    public class iScsiSessionData : Identifiable
    {
        public iScsiTargetData Target { get; set; }
        public bool Connected { get; set; }
    }

    public class PortConnectionData
    {
        public string PortAId { get; set; }
        public string PortBId { get; set; }
        public bool Connected { get; set; }
    }

    public class ScsiPortNexusData
    {
        public string InitiatorPortId { get; set; }
        public string TargetPortId { get; set; }
    }

    public class VirtualTargetDomainData : Identifiable
    {
        public string InitiatorHostId { get; set; }
        public string TargetHostId { get; set; }
    }

    public class VirtualTargetDeviceData : Identifiable
    {
        public string TargetDomainId { get; set; }
        public string InitiatorPortId { get; set; }
        public string TargetPortId { get; set; }
    }

    public enum LogicalUnitType
    {
        Disk = 0,
        iSCSI = 1
    }

    public class VirtualLogicalUnitData : Identifiable
    {
        public string LogicalDiskId { get; set; }
        public string VirtualTargetDeviceId { get; set; }
        public LUN Lun { get; set; }
        public LogicalUnitType Type { get; set; }
    }

    #endregion

    #region Performance

    public enum PerformanceType
    {
        DiskPool = 0,
        SharedDiskPool = 1,
        DiskPoolGrossDataPerformance = 2,
        DiskPoolNetDataPerformance = 3,
        AsyncReplication = 4
    }

    public class PerformanceData
    {
    }

    public class DiskPoolPerformance : PerformanceData
    {
        public DataSize BytesAvailable { get; set; }
    }

    public class ReplicationPerformance : PerformanceData
    {
        public int InitializationPercentage { get; set; }
    }

    /// <summary>
    /// The performance of one object.
    /// </summary>
    public class CollectionPointData
    {
        public string ObjectId { get; set; }
        public PerformanceData PerformanceData { get; set; }
    }

    #endregion
}

namespace EvveVex.Executive.Scsi
{
    [Flags]
    public enum PortRole
    {
        None = 0,
        Target = 1,
        Initiator = 2,
        InitiatorTarget = Initiator | Target,
        HAMirror = 4
    }

    public enum ScsiPortType
    {
        Null = 0,
        iSCSI = 1,
        Fibre = 2
    }

    /// <summary>
    /// A logical unit number.
    /// </summary>
    public class LUN
    {
        public LUN() { }

        public LUN(ushort value) { Value = value; }

        public ushort Value { get; set; }

        public override string ToString() => Value.ToString();
    }
}

namespace EvveVex.Executive.iSCSI
{
    public enum PortalState
    {
        NotReady = 0,
        Ready = 1
    }
}

namespace EvveVex.Executive.FC
{
    public enum PortState
    {
        NotReady = 0,
        Target = 1
    }

    public class FcPortStateInfo
    {
        public PortState State { get; set; }
    }

    public class ServerFcPortData : ServerScsiPortData
    {
        public FcPortStateInfo StateInfo { get; set; }
    }
}
