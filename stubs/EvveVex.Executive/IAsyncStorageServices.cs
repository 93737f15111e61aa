// Stand-in for the storage server's service contract (EvveVex.Executive.IAsyncStorageServices): the
// Begin/End pairs and Start/Complete operations Smart Deployment calls.
using System;
using EvveVex.Executive.Scsi;

namespace EvveVex.Executive
{
    /// <summary>
    /// Returns the version of the service.
    /// </summary>
    public interface IVersionService
    {
        VersionData GetVersion();
    }

    /// <summary>
    /// Tells who the caller is.
    /// </summary>
    public interface IAuthorizationService
    {
        UserData GetCurrentUser();
    }

    /// <summary>
    /// The asynchronous service of a storage server group.
    /// </summary>
    public interface IAsyncStorageServices
    {
        IAsyncResult BeginAddMirror(string virtualDiskId, string logicalDiskId, bool addRedundancy, string sourceLogicalDiskId, AsyncCallback callback, object state);
        VirtualDiskData EndAddMirror(IAsyncResult result);
        IAsyncResult BeginAddServer(string hostName, bool disableLogin, AsyncCallback callback, object state);
        void EndAddServer(IAsyncResult result);
        IAsyncResult BeginAddTargetPortal(string initiatorId, string address, ushort port, AsyncCallback callback, object state);
        iScsiSessionData[] EndAddTargetPortal(IAsyncResult result);
        IAsyncResult BeginAssignPort(string clientId, string portId, AsyncCallback callback, object state);
        ScsiPortData EndAssignPort(IAsyncResult result);
        IAsyncResult BeginAssignRole(string userId, string roleId, AsyncCallback callback, object state);
        UserData EndAssignRole(IAsyncResult result);
        IAsyncResult BeginCreatePool(string serverId, uint blockSize, uint chunkSize, string poolAlias, string description, string[] physicalDiskIds, AsyncCallback callback, object state);
        DiskPoolData EndCreatePool(IAsyncResult result);
        IAsyncResult BeginCreatePoolLogicalDisk(string poolId, PoolVolumeType type, DataSize size, DataSize sectorSize, DataSize minQuota, DataSize maxQuota, bool encryptionEnabled, AsyncCallback callback, object state);
        PoolLogicalDiskData EndCreatePoolLogicalDisk(IAsyncResult result);
        IAsyncResult BeginCreateRole(string alias, string description, PrivilegeSet privileges, AsyncCallback callback, object state);
        RoleData EndCreateRole(IAsyncResult result);
        IAsyncResult BeginCreateTargetDevice(string targetDomainId, ScsiPortNexusData nexus, AsyncCallback callback, object state);
        VirtualTargetDeviceData EndCreateTargetDevice(IAsyncResult result);
        IAsyncResult BeginCreateTargetDomain(string initiatorHostId, string targetHostId, AsyncCallback callback, object state);
        VirtualTargetDomainData EndCreateTargetDomain(IAsyncResult result);
        IAsyncResult BeginCreateUser(string name, string description, string emailAddress, AsyncCallback callback, object state);
        UserData EndCreateUser(IAsyncResult result);
        IAsyncResult BeginCreateVimDiskDataStore(string vimDiskId, AsyncCallback callback, object state);
        void EndCreateVimDiskDataStore(IAsyncResult result);
        IAsyncResult BeginCreateVirtualDiskEx2(VirtualDiskData virtualDisk, string firstLogicalDiskId, string secondLogicalDiskId, string backupLogicalDiskId, bool addRedundancy, string[] assignToUsers, AsyncCallback callback, object state);
        VirtualDiskData EndCreateVirtualDiskEx2(IAsyncResult result);
        IAsyncResult BeginCreateVirtualDiskTemplate(VirtualDiskTemplateData templateData, AsyncCallback callback, object state);
        VirtualDiskTemplateData EndCreateVirtualDiskTemplate(IAsyncResult result);
        IAsyncResult BeginDeleteClient(string clientId, AsyncCallback callback, object state);
        void EndDeleteClient(IAsyncResult result);
        IAsyncResult BeginDeleteLogicalDisk(string logicalDiskId, AsyncCallback callback, object state);
        void EndDeleteLogicalDisk(IAsyncResult result);
        IAsyncResult BeginDeleteTargetDevice(string targetDeviceId, AsyncCallback callback, object state);
        void EndDeleteTargetDevice(IAsyncResult result);
        IAsyncResult BeginDeleteTargetDomain(string targetDomainId, AsyncCallback callback, object state);
        void EndDeleteTargetDomain(IAsyncResult result);
        IAsyncResult BeginDeleteVirtualDisk(string virtualDiskId, bool deleteLogicalDisks, AsyncCallback callback, object state);
        void EndDeleteVirtualDisk(IAsyncResult result);
        IAsyncResult BeginGetAsyncReplications(AsyncCallback callback, object state);
        AsyncReplicationData[] EndGetAsyncReplications(IAsyncResult result);
        IAsyncResult BeginGetClients(AsyncCallback callback, object state);
        ClientHostData[] EndGetClients(IAsyncResult result);
        IAsyncResult BeginGetCurrentUser(AsyncCallback callback, object state);
        UserData EndGetCurrentUser(IAsyncResult result);
        IAsyncResult BeginGetDiskPools(AsyncCallback callback, object state);
        DiskPoolData[] EndGetDiskPools(IAsyncResult result);
        IAsyncResult BeginGetLogicalDisks(AsyncCallback callback, object state);
        LogicalDiskData[] EndGetLogicalDisks(IAsyncResult result);
        IAsyncResult BeginGetLogicalUnits(AsyncCallback callback, object state);
        VirtualLogicalUnitData[] EndGetLogicalUnits(IAsyncResult result);
        IAsyncResult BeginGetNextFreeLun(string targetDeviceId, AsyncCallback callback, object state);
        LUN EndGetNextFreeLun(IAsyncResult result);
        IAsyncResult BeginGetNextPoolAlias(string serverId, AsyncCallback callback, object state);
        string EndGetNextPoolAlias(IAsyncResult result);
        IAsyncResult BeginGetNextVirtualDiskAlias(string baseAlias, AsyncCallback callback, object state);
        string EndGetNextVirtualDiskAlias(IAsyncResult result);
        IAsyncResult BeginGetOperations(AsyncCallback callback, object state);
        OperationData[] EndGetOperations(IAsyncResult result);
        IAsyncResult BeginGetPartnerships(AsyncCallback callback, object state);
        PartnershipData[] EndGetPartnerships(IAsyncResult result);
        IAsyncResult BeginGetPerformance(string[] objectIds, AsyncCallback callback, object state);
        PerformanceData[] EndGetPerformance(IAsyncResult result);
        IAsyncResult BeginGetPerformanceByType(PerformanceType[] types, AsyncCallback callback, object state);
        CollectionPointData[] EndGetPerformanceByType(IAsyncResult result);
        IAsyncResult BeginGetPhysicalDisks(AsyncCallback callback, object state);
        PhysicalDiskData[] EndGetPhysicalDisks(IAsyncResult result);
        IAsyncResult BeginGetPortConnections(AsyncCallback callback, object state);
        PortConnectionData[] EndGetPortConnections(IAsyncResult result);
        IAsyncResult BeginGetPorts(AsyncCallback callback, object state);
        ScsiPortData[] EndGetPorts(IAsyncResult result);
        IAsyncResult BeginGetRoles(AsyncCallback callback, object state);
        RoleData[] EndGetRoles(IAsyncResult result);
        IAsyncResult BeginGetServerGroups(AsyncCallback callback, object state);
        ServerHostGroupData[] EndGetServerGroups(IAsyncResult result);
        IAsyncResult BeginGetServers(AsyncCallback callback, object state);
        ServerHostData[] EndGetServers(IAsyncResult result);
        IAsyncResult BeginGetSharedDiskPools(AsyncCallback callback, object state);
        SharedDiskPoolData[] EndGetSharedDiskPools(IAsyncResult result);
        IAsyncResult BeginGetTargetDevices(AsyncCallback callback, object state);
        VirtualTargetDeviceData[] EndGetTargetDevices(IAsyncResult result);
        IAsyncResult BeginGetTargetDomains(AsyncCallback callback, object state);
        VirtualTargetDomainData[] EndGetTargetDomains(IAsyncResult result);
        IAsyncResult BeginGetUsers(AsyncCallback callback, object state);
        UserData[] EndGetUsers(IAsyncResult result);
        IAsyncResult BeginGetVersion(AsyncCallback callback, object state);
        VersionData EndGetVersion(IAsyncResult result);
        IAsyncResult BeginGetVirtualDiskTemplates(AsyncCallback callback, object state);
        VirtualDiskTemplateData[] EndGetVirtualDiskTemplates(IAsyncResult result);
        IAsyncResult BeginGetVirtualDisks(AsyncCallback callback, object state);
        VirtualDiskData[] EndGetVirtualDisks(IAsyncResult result);
        IAsyncResult BeginGetiScsiPorts(AsyncCallback callback, object state);
        ScsiPortData[] EndGetiScsiPorts(IAsyncResult result);
        IAsyncResult BeginGetiScsiSessions(AsyncCallback callback, object state);
        iScsiSessionData[] EndGetiScsiSessions(IAsyncResult result);
        IAsyncResult BeginImportPool(string poolId, AsyncCallback callback, object state);
        DiskPoolData EndImportPool(IAsyncResult result);
        IAsyncResult BeginLoginTarget(string sessionId, AsyncCallback callback, object state);
        iScsiSessionData EndLoginTarget(IAsyncResult result);
        IAsyncResult BeginMapLogicalDisk(string logicalDiskId, ScsiPortNexusData nexus, LUN lun, string initiatorHostId, LogicalUnitType mappingType, AsyncCallback callback, object state);
        VirtualLogicalUnitData EndMapLogicalDisk(IAsyncResult result);
        IAsyncResult BeginPreserveConfiguration(AsyncCallback callback, object state);
        ServerHostData[] EndPreserveConfiguration(IAsyncResult result);
        IAsyncResult BeginRegisterClient(string hostName, string description, ClientMachineType type, PathPolicy mode, string[] preferredServerIds, AsyncCallback callback, object state);
        ClientHostData EndRegisterClient(IAsyncResult result);
        IAsyncResult BeginRegisterClientEx(ClientHostData hostData, string[] preferredServerIds, AsyncCallback callback, object state);
        ClientHostData EndRegisterClientEx(IAsyncResult result);
        IAsyncResult BeginReleaseDisk(string diskId, AsyncCallback callback, object state);
        void EndReleaseDisk(IAsyncResult result);
        IAsyncResult BeginRescanServerPorts(string serverId, AsyncCallback callback, object state);
        void EndRescanServerPorts(IAsyncResult result);
        IAsyncResult BeginServeVirtualDisksToHost(string hostId, string[] virtualDisks, bool addRedundancy, LUN startingLun, AsyncCallback callback, object state);
        VirtualLogicalUnitData[] EndServeVirtualDisksToHost(IAsyncResult result);
        IAsyncResult BeginSetBackupStorageFolder(string serverId, string backupPath, AsyncCallback callback, object state);
        ServerHostData EndSetBackupStorageFolder(IAsyncResult result);
        IAsyncResult BeginSetClientCapabilities(string clientId, bool mpio, bool alua, AsyncCallback callback, object state);
        ClientHostData EndSetClientCapabilities(IAsyncResult result);
        IAsyncResult BeginSetClientProperties(string clientId, string hostName, string description, ClientMachineType type, PathPolicy mode, string[] preferredServerIds, AsyncCallback callback, object state);
        ClientHostData EndSetClientProperties(IAsyncResult result);
        IAsyncResult BeginSetHypervisorHost(string serverId, string hostId, AsyncCallback callback, object state);
        ServerHostData EndSetHypervisorHost(IAsyncResult result);
        IAsyncResult BeginSetPortProperties(string portId, string alias, string description, AsyncCallback callback, object state);
        ScsiPortData EndSetPortProperties(IAsyncResult result);
        IAsyncResult BeginSetServerCacheSize(string serverId, DataSize size, AsyncCallback callback, object state);
        ServerHostData EndSetServerCacheSize(IAsyncResult result);
        IAsyncResult BeginSetServerGroupPropertiesEx(string groupId, string alias, string description, uint speed, string supportBundleRelayAddress, int selfHealingDelay, TelemetrySetting telemetry, uint crashRecoveryCount, bool cyberResiliencyModeEnabled, string localityId, AsyncCallback callback, object state);
        ServerHostGroupData EndSetServerGroupPropertiesEx(IAsyncResult result);
        IAsyncResult BeginSetServerOffline(string serverId, AsyncCallback callback, object state);
        ServerHostData EndSetServerOffline(IAsyncResult result);
        IAsyncResult BeginSetServerPortProperties(string portId, ServerPortPropertiesData properties, AsyncCallback callback, object state);
        ScsiPortData EndSetServerPortProperties(IAsyncResult result);
        IAsyncResult BeginToggleServerGroupSystemManagedMirroringEnabled(string groupId, bool enabled, AsyncCallback callback, object state);
        ServerHostGroupData EndToggleServerGroupSystemManagedMirroringEnabled(IAsyncResult result);
        IAsyncResult BeginUnmapLogicalDisk(string logicalDiskId, ScsiPortNexusData nexusData, AsyncCallback callback, object state);
        void EndUnmapLogicalDisk(IAsyncResult result);

        OperationData StartCollectSupportBundle(SupportBundleType bundleType, bool includeAllServers);
        ServerHostData[] CompleteCollectSupportBundle(string operationId);
        OperationData StartCreatePoolEx(string serverId, uint blockSize, uint chunkSize, string poolAlias, string description, string[] physicalDiskIds, int[] physicalDiskTiers, int maxTierNumber, int tierReservedPct, bool deduplicationEnabled);
        OperationData StartSetServerOffline(string serverId);
        ServerHostData CompleteSetServerOffline(string operationId);
        OperationData StartSetServerOnline(string serverId);
        ServerHostData CompleteSetServerOnline(string operationId);
    }
}
