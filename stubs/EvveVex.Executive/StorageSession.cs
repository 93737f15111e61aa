// Stand-in for the client channel of the storage server's service (EvveVex.Executive): one logged-in session of a
// user with the in-memory storage server; every call runs on the server and returns a copy of its data, as over the wire.
using System;
using System.Runtime.ExceptionServices;
using System.ServiceModel;
using System.Threading;
using EvveVex.Executive.Scsi;

namespace EvveVex.Executive
{
    /// <summary>
    /// A session of one user with a storage server.
    /// </summary>
    internal sealed class StorageSession : IAsyncStorageServices
    {
        #region Fields

        private readonly StorageServer _server;
        private readonly string _userId;

        #endregion

        #region Constructor

        internal StorageSession(StorageServer server, string userId)
        {
            _server = server;
            _userId = userId;
            IsOpen = true;
        }

        #endregion

        #region Session

        internal bool IsOpen { get; private set; }

        internal void Close()
        {
            IsOpen = false;
        }

        private IAsyncResult Read(Func<object> call, AsyncCallback callback, object state)
        {
            return Run(false, call, callback, state);
        }

        private IAsyncResult Write(Func<object> call, AsyncCallback callback, object state)
        {
            return Run(true, call, callback, state);
        }

        private IAsyncResult Write(Action call, AsyncCallback callback, object state)
        {
            return Run(true, () => { call(); return null; }, callback, state);
        }

        private IAsyncResult Run(bool write, Func<object> call, AsyncCallback callback, object state)
        {
            var result = new CallResult { AsyncState = state };
            try
            {
                CheckOpen();
                result.Value = _server.Invoke(_userId, write, call);
            }
            catch (Exception e)
            {
                result.Error = e;
            }
            callback?.Invoke(result);
            return result;
        }

        private static T End<T>(IAsyncResult result)
        {
            var callResult = (CallResult)result;
            if (callResult.Error != null)
            {
                ExceptionDispatchInfo.Capture(callResult.Error).Throw();
            }
            return (T)callResult.Value;
        }

        private void CheckOpen()
        {
            if (!IsOpen)
            {
                throw new CommunicationObjectAbortedException("The session with the storage server is closed.");
            }
        }

        /// <summary>
        /// The result of a call, complete when the Begin call returns.
        /// </summary>
        private sealed class CallResult : IAsyncResult
        {
            public object Value;
            public Exception Error;
            public object AsyncState { get; set; }
            public WaitHandle AsyncWaitHandle => new ManualResetEvent(true);
            public bool CompletedSynchronously => true;
            public bool IsCompleted => true;
        }

        #endregion

        #region IAsyncStorageServices

        public IAsyncResult BeginAddMirror(string virtualDiskId, string logicalDiskId, bool addRedundancy, string sourceLogicalDiskId, AsyncCallback callback, object state) => Write(() => _server.AddMirror(virtualDiskId, logicalDiskId, addRedundancy, sourceLogicalDiskId), callback, state);
        public VirtualDiskData EndAddMirror(IAsyncResult result) => End<VirtualDiskData>(result);
        public IAsyncResult BeginAddServer(string hostName, bool disableLogin, AsyncCallback callback, object state) => Write(() => _server.AddServer(hostName, disableLogin), callback, state);
        public void EndAddServer(IAsyncResult result) => End<object>(result);
        public IAsyncResult BeginAddTargetPortal(string initiatorId, string address, ushort port, AsyncCallback callback, object state) => Write(() => _server.AddTargetPortal(initiatorId, address, port), callback, state);
        public iScsiSessionData[] EndAddTargetPortal(IAsyncResult result) => End<iScsiSessionData[]>(result);
        public IAsyncResult BeginAssignPort(string clientId, string portId, AsyncCallback callback, object state) => Write(() => _server.AssignPort(clientId, portId), callback, state);
        public ScsiPortData EndAssignPort(IAsyncResult result) => End<ScsiPortData>(result);
        public IAsyncResult BeginAssignRole(string userId, string roleId, AsyncCallback callback, object state) => Write(() => _server.AssignRole(userId, roleId), callback, state);
        public UserData EndAssignRole(IAsyncResult result) => End<UserData>(result);
        public IAsyncResult BeginCreatePool(string serverId, uint blockSize, uint chunkSize, string poolAlias, string description, string[] physicalDiskIds, AsyncCallback callback, object state) => Write(() => _server.CreatePool(serverId, blockSize, chunkSize, poolAlias, description, physicalDiskIds), callback, state);
        public DiskPoolData EndCreatePool(IAsyncResult result) => End<DiskPoolData>(result);
        public IAsyncResult BeginCreatePoolLogicalDisk(string poolId, PoolVolumeType type, DataSize size, DataSize sectorSize, DataSize minQuota, DataSize maxQuota, bool encryptionEnabled, AsyncCallback callback, object state) => Write(() => _server.CreatePoolLogicalDisk(poolId, type, size, sectorSize, minQuota, maxQuota, encryptionEnabled), callback, state);
        public PoolLogicalDiskData EndCreatePoolLogicalDisk(IAsyncResult result) => End<PoolLogicalDiskData>(result);
        public IAsyncResult BeginCreateRole(string alias, string description, PrivilegeSet privileges, AsyncCallback callback, object state) => Write(() => _server.CreateRole(alias, description, privileges), callback, state);
        public RoleData EndCreateRole(IAsyncResult result) => End<RoleData>(result);
        public IAsyncResult BeginCreateTargetDevice(string targetDomainId, ScsiPortNexusData nexus, AsyncCallback callback, object state) => Write(() => _server.CreateTargetDevice(targetDomainId, nexus), callback, state);
        public VirtualTargetDeviceData EndCreateTargetDevice(IAsyncResult result) => End<VirtualTargetDeviceData>(result);
        public IAsyncResult BeginCreateTargetDomain(string initiatorHostId, string targetHostId, AsyncCallback callback, object state) => Write(() => _server.CreateTargetDomain(initiatorHostId, targetHostId), callback, state);
        public VirtualTargetDomainData EndCreateTargetDomain(IAsyncResult result) => End<VirtualTargetDomainData>(result);
        public IAsyncResult BeginCreateUser(string name, string description, string emailAddress, AsyncCallback callback, object state) => Write(() => _server.CreateUser(name, description, emailAddress), callback, state);
        public UserData EndCreateUser(IAsyncResult result) => End<UserData>(result);
        public IAsyncResult BeginCreateVimDiskDataStore(string vimDiskId, AsyncCallback callback, object state) => Write(() => _server.CreateVimDiskDataStore(vimDiskId), callback, state);
        public void EndCreateVimDiskDataStore(IAsyncResult result) => End<object>(result);
        public IAsyncResult BeginCreateVirtualDiskEx2(VirtualDiskData virtualDisk, string firstLogicalDiskId, string secondLogicalDiskId, string backupLogicalDiskId, bool addRedundancy, string[] assignToUsers, AsyncCallback callback, object state) => Write(() => _server.CreateVirtualDiskEx2(virtualDisk, firstLogicalDiskId, secondLogicalDiskId, backupLogicalDiskId, addRedundancy, assignToUsers), callback, state);
        public VirtualDiskData EndCreateVirtualDiskEx2(IAsyncResult result) => End<VirtualDiskData>(result);
        public IAsyncResult BeginCreateVirtualDiskTemplate(VirtualDiskTemplateData templateData, AsyncCallback callback, object state) => Write(() => _server.CreateVirtualDiskTemplate(templateData), callback, state);
        public VirtualDiskTemplateData EndCreateVirtualDiskTemplate(IAsyncResult result) => End<VirtualDiskTemplateData>(result);
        public IAsyncResult BeginDeleteClient(string clientId, AsyncCallback callback, object state) => Write(() => _server.DeleteClient(clientId), callback, state);
        public void EndDeleteClient(IAsyncResult result) => End<object>(result);
        public IAsyncResult BeginDeleteLogicalDisk(string logicalDiskId, AsyncCallback callback, object state) => Write(() => _server.DeleteLogicalDisk(logicalDiskId), callback, state);
        public void EndDeleteLogicalDisk(IAsyncResult result) => End<object>(result);
        public IAsyncResult BeginDeleteTargetDevice(string targetDeviceId, AsyncCallback callback, object state) => Write(() => _server.DeleteTargetDevice(targetDeviceId), callback, state);
        public void EndDeleteTargetDevice(IAsyncResult result) => End<object>(result);
        public IAsyncResult BeginDeleteTargetDomain(string targetDomainId, AsyncCallback callback, object state) => Write(() => _server.DeleteTargetDomain(targetDomainId), callback, state);
        public void EndDeleteTargetDomain(IAsyncResult result) => End<object>(result);
        public IAsyncResult BeginDeleteVirtualDisk(string virtualDiskId, bool deleteLogicalDisks, AsyncCallback callback, object state) => Write(() => _server.DeleteVirtualDisk(virtualDiskId, deleteLogicalDisks), callback, state);
        public void EndDeleteVirtualDisk(IAsyncResult result) => End<object>(result);
        public IAsyncResult BeginGetAsyncReplications(AsyncCallback callback, object state) => Read(() => _server.GetAsyncReplications(), callback, state);
        public AsyncReplicationData[] EndGetAsyncReplications(IAsyncResult result) => End<AsyncReplicationData[]>(result);
        public IAsyncResult BeginGetClients(AsyncCallback callback, object state) => Read(() => _server.GetClients(), callback, state);
        public ClientHostData[] EndGetClients(IAsyncResult result) => End<ClientHostData[]>(result);
        public IAsyncResult BeginGetCurrentUser(AsyncCallback callback, object state) => Read(() => _server.GetUser(_userId), callback, state);
        public UserData EndGetCurrentUser(IAsyncResult result) => End<UserData>(result);
        public IAsyncResult BeginGetDiskPools(AsyncCallback callback, object state) => Read(() => _server.GetDiskPools(), callback, state);
        public DiskPoolData[] EndGetDiskPools(IAsyncResult result) => End<DiskPoolData[]>(result);
        public IAsyncResult BeginGetLogicalDisks(AsyncCallback callback, object state) => Read(() => _server.GetLogicalDisks(), callback, state);
        public LogicalDiskData[] EndGetLogicalDisks(IAsyncResult result) => End<LogicalDiskData[]>(result);
        public IAsyncResult BeginGetLogicalUnits(AsyncCallback callback, object state) => Read(() => _server.GetLogicalUnits(), callback, state);
        public VirtualLogicalUnitData[] EndGetLogicalUnits(IAsyncResult result) => End<VirtualLogicalUnitData[]>(result);
        public IAsyncResult BeginGetNextFreeLun(string targetDeviceId, AsyncCallback callback, object state) => Read(() => _server.GetNextFreeLun(targetDeviceId), callback, state);
        public LUN EndGetNextFreeLun(IAsyncResult result) => End<LUN>(result);
        public IAsyncResult BeginGetNextPoolAlias(string serverId, AsyncCallback callback, object state) => Read(() => _server.GetNextPoolAlias(serverId), callback, state);
        public string EndGetNextPoolAlias(IAsyncResult result) => End<string>(result);
        public IAsyncResult BeginGetNextVirtualDiskAlias(string baseAlias, AsyncCallback callback, object state) => Read(() => _server.GetNextVirtualDiskAlias(baseAlias), callback, state);
        public string EndGetNextVirtualDiskAlias(IAsyncResult result) => End<string>(result);
        public IAsyncResult BeginGetOperations(AsyncCallback callback, object state) => Read(() => _server.GetOperations(), callback, state);
        public OperationData[] EndGetOperations(IAsyncResult result) => End<OperationData[]>(result);
        public IAsyncResult BeginGetPartnerships(AsyncCallback callback, object state) => Read(() => _server.GetPartnerships(), callback, state);
        public PartnershipData[] EndGetPartnerships(IAsyncResult result) => End<PartnershipData[]>(result);
        public IAsyncResult BeginGetPerformance(string[] objectIds, AsyncCallback callback, object state) => Read(() => _server.GetPerformance(objectIds), callback, state);
        public PerformanceData[] EndGetPerformance(IAsyncResult result) => End<PerformanceData[]>(result);
        public IAsyncResult BeginGetPerformanceByType(PerformanceType[] types, AsyncCallback callback, object state) => Read(() => _server.GetPerformanceByType(types), callback, state);
        public CollectionPointData[] EndGetPerformanceByType(IAsyncResult result) => End<CollectionPointData[]>(result);
        public IAsyncResult BeginGetPhysicalDisks(AsyncCallback callback, object state) => Read(() => _server.GetPhysicalDisks(), callback, state);
        public PhysicalDiskData[] EndGetPhysicalDisks(IAsyncResult result) => End<PhysicalDiskData[]>(result);
        public IAsyncResult BeginGetPortConnections(AsyncCallback callback, object state) => Read(() => _server.GetPortConnections(), callback, state);
        public PortConnectionData[] EndGetPortConnections(IAsyncResult result) => End<PortConnectionData[]>(result);
        public IAsyncResult BeginGetPorts(AsyncCallback callback, object state) => Read(() => _server.GetPorts(), callback, state);
        public ScsiPortData[] EndGetPorts(IAsyncResult result) => End<ScsiPortData[]>(result);
        public IAsyncResult BeginGetRoles(AsyncCallback callback, object state) => Read(() => _server.GetRoles(), callback, state);
        public RoleData[] EndGetRoles(IAsyncResult result) => End<RoleData[]>(result);
        public IAsyncResult BeginGetServerGroups(AsyncCallback callback, object state) => Read(() => _server.GetServerGroups(), callback, state);
        public ServerHostGroupData[] EndGetServerGroups(IAsyncResult result) => End<ServerHostGroupData[]>(result);
        public IAsyncResult BeginGetServers(AsyncCallback callback, object state) => Read(() => _server.GetServers(), callback, state);
        public ServerHostData[] EndGetServers(IAsyncResult result) => End<ServerHostData[]>(result);
        public IAsyncResult BeginGetSharedDiskPools(AsyncCallback callback, object state) => Read(() => _server.GetSharedDiskPools(), callback, state);
        public SharedDiskPoolData[] EndGetSharedDiskPools(IAsyncResult result) => End<SharedDiskPoolData[]>(result);
        public IAsyncResult BeginGetTargetDevices(AsyncCallback callback, object state) => Read(() => _server.GetTargetDevices(), callback, state);
        public VirtualTargetDeviceData[] EndGetTargetDevices(IAsyncResult result) => End<VirtualTargetDeviceData[]>(result);
        public IAsyncResult BeginGetTargetDomains(AsyncCallback callback, object state) => Read(() => _server.GetTargetDomains(), callback, state);
        public VirtualTargetDomainData[] EndGetTargetDomains(IAsyncResult result) => End<VirtualTargetDomainData[]>(result);
        public IAsyncResult BeginGetUsers(AsyncCallback callback, object state) => Read(() => _server.GetUsers(), callback, state);
        public UserData[] EndGetUsers(IAsyncResult result) => End<UserData[]>(result);
        public IAsyncResult BeginGetVersion(AsyncCallback callback, object state) => Read(() => _server.GetVersion(), callback, state);
        public VersionData EndGetVersion(IAsyncResult result) => End<VersionData>(result);
        public IAsyncResult BeginGetVirtualDiskTemplates(AsyncCallback callback, object state) => Read(() => _server.GetVirtualDiskTemplates(), callback, state);
        public VirtualDiskTemplateData[] EndGetVirtualDiskTemplates(IAsyncResult result) => End<VirtualDiskTemplateData[]>(result);
        public IAsyncResult BeginGetVirtualDisks(AsyncCallback callback, object state) => Read(() => _server.GetVirtualDisks(), callback, state);
        public VirtualDiskData[] EndGetVirtualDisks(IAsyncResult result) => End<VirtualDiskData[]>(result);
        public IAsyncResult BeginGetiScsiPorts(AsyncCallback callback, object state) => Read(() => _server.GetiScsiPorts(), callback, state);
        public ScsiPortData[] EndGetiScsiPorts(IAsyncResult result) => End<ScsiPortData[]>(result);
        public IAsyncResult BeginGetiScsiSessions(AsyncCallback callback, object state) => Read(() => _server.GetiScsiSessions(), callback, state);
        public iScsiSessionData[] EndGetiScsiSessions(IAsyncResult result) => End<iScsiSessionData[]>(result);
        public IAsyncResult BeginImportPool(string poolId, AsyncCallback callback, object state) => Write(() => _server.ImportPool(poolId), callback, state);
        public DiskPoolData EndImportPool(IAsyncResult result) => End<DiskPoolData>(result);
        public IAsyncResult BeginLoginTarget(string sessionId, AsyncCallback callback, object state) => Write(() => _server.LoginTarget(sessionId), callback, state);
        public iScsiSessionData EndLoginTarget(IAsyncResult result) => End<iScsiSessionData>(result);
        public IAsyncResult BeginMapLogicalDisk(string logicalDiskId, ScsiPortNexusData nexus, LUN lun, string initiatorHostId, LogicalUnitType mappingType, AsyncCallback callback, object state) => Write(() => _server.MapLogicalDisk(logicalDiskId, nexus, lun, initiatorHostId, mappingType), callback, state);
        public VirtualLogicalUnitData EndMapLogicalDisk(IAsyncResult result) => End<VirtualLogicalUnitData>(result);
        public IAsyncResult BeginPreserveConfiguration(AsyncCallback callback, object state) => Write(() => _server.PreserveConfiguration(), callback, state);
        public ServerHostData[] EndPreserveConfiguration(IAsyncResult result) => End<ServerHostData[]>(result);
        public IAsyncResult BeginRegisterClient(string hostName, string description, ClientMachineType type, PathPolicy mode, string[] preferredServerIds, AsyncCallback callback, object state) => Write(() => _server.RegisterClient(hostName, description, type, mode, preferredServerIds), callback, state);
        public ClientHostData EndRegisterClient(IAsyncResult result) => End<ClientHostData>(result);
        public IAsyncResult BeginRegisterClientEx(ClientHostData hostData, string[] preferredServerIds, AsyncCallback callback, object state) => Write(() => _server.RegisterClientEx(hostData, preferredServerIds), callback, state);
        public ClientHostData EndRegisterClientEx(IAsyncResult result) => End<ClientHostData>(result);
        public IAsyncResult BeginReleaseDisk(string diskId, AsyncCallback callback, object state) => Write(() => _server.ReleaseDisk(diskId), callback, state);
        public void EndReleaseDisk(IAsyncResult result) => End<object>(result);
        public IAsyncResult BeginRescanServerPorts(string serverId, AsyncCallback callback, object state) => Write(() => _server.RescanServerPorts(serverId), callback, state);
        public void EndRescanServerPorts(IAsyncResult result) => End<object>(result);
        public IAsyncResult BeginServeVirtualDisksToHost(string hostId, string[] virtualDisks, bool addRedundancy, LUN startingLun, AsyncCallback callback, object state) => Write(() => _server.ServeVirtualDisksToHost(hostId, virtualDisks, addRedundancy, startingLun), callback, state);
        public VirtualLogicalUnitData[] EndServeVirtualDisksToHost(IAsyncResult result) => End<VirtualLogicalUnitData[]>(result);
        public IAsyncResult BeginSetBackupStorageFolder(string serverId, string backupPath, AsyncCallback callback, object state) => Write(() => _server.SetBackupStorageFolder(serverId, backupPath), callback, state);
        public ServerHostData EndSetBackupStorageFolder(IAsyncResult result) => End<ServerHostData>(result);
        public IAsyncResult BeginSetClientCapabilities(string clientId, bool mpio, bool alua, AsyncCallback callback, object state) => Write(() => _server.SetClientCapabilities(clientId, mpio, alua), callback, state);
        public ClientHostData EndSetClientCapabilities(IAsyncResult result) => End<ClientHostData>(result);
        public IAsyncResult BeginSetClientProperties(string clientId, string hostName, string description, ClientMachineType type, PathPolicy mode, string[] preferredServerIds, AsyncCallback callback, object state) => Write(() => _server.SetClientProperties(clientId, hostName, description, type, mode, preferredServerIds), callback, state);
        public ClientHostData EndSetClientProperties(IAsyncResult result) => End<ClientHostData>(result);
        public IAsyncResult BeginSetHypervisorHost(string serverId, string hostId, AsyncCallback callback, object state) => Write(() => _server.SetHypervisorHost(serverId, hostId), callback, state);
        public ServerHostData EndSetHypervisorHost(IAsyncResult result) => End<ServerHostData>(result);
        public IAsyncResult BeginSetPortProperties(string portId, string alias, string description, AsyncCallback callback, object state) => Write(() => _server.SetPortProperties(portId, alias, description), callback, state);
        public ScsiPortData EndSetPortProperties(IAsyncResult result) => End<ScsiPortData>(result);
        public IAsyncResult BeginSetServerCacheSize(string serverId, DataSize size, AsyncCallback callback, object state) => Write(() => _server.SetServerCacheSize(serverId, size), callback, state);
        public ServerHostData EndSetServerCacheSize(IAsyncResult result) => End<ServerHostData>(result);
        public IAsyncResult BeginSetServerGroupPropertiesEx(string groupId, string alias, string description, uint speed, string supportBundleRelayAddress, int selfHealingDelay, TelemetrySetting telemetry, uint crashRecoveryCount, bool cyberResiliencyModeEnabled, string localityId, AsyncCallback callback, object state) => Write(() => _server.SetServerGroupPropertiesEx(groupId, alias, description, speed, supportBundleRelayAddress, selfHealingDelay, telemetry, crashRecoveryCount, cyberResiliencyModeEnabled, localityId), callback, state);
        public ServerHostGroupData EndSetServerGroupPropertiesEx(IAsyncResult result) => End<ServerHostGroupData>(result);
        public IAsyncResult BeginSetServerOffline(string serverId, AsyncCallback callback, object state) => Write(() => _server.SetServerOffline(serverId), callback, state);
        public ServerHostData EndSetServerOffline(IAsyncResult result) => End<ServerHostData>(result);
        public IAsyncResult BeginSetServerPortProperties(string portId, ServerPortPropertiesData properties, AsyncCallback callback, object state) => Write(() => _server.SetServerPortProperties(portId, properties), callback, state);
        public ScsiPortData EndSetServerPortProperties(IAsyncResult result) => End<ScsiPortData>(result);
        public IAsyncResult BeginToggleServerGroupSystemManagedMirroringEnabled(string groupId, bool enabled, AsyncCallback callback, object state) => Write(() => _server.ToggleServerGroupSystemManagedMirroringEnabled(groupId, enabled), callback, state);
        public ServerHostGroupData EndToggleServerGroupSystemManagedMirroringEnabled(IAsyncResult result) => End<ServerHostGroupData>(result);
        public IAsyncResult BeginUnmapLogicalDisk(string logicalDiskId, ScsiPortNexusData nexusData, AsyncCallback callback, object state) => Write(() => _server.UnmapLogicalDisk(logicalDiskId, nexusData), callback, state);
        public void EndUnmapLogicalDisk(IAsyncResult result) => End<object>(result);

        public OperationData StartCollectSupportBundle(SupportBundleType bundleType, bool includeAllServers) => Start(() => _server.StartCollectSupportBundle(bundleType));
        public ServerHostData[] CompleteCollectSupportBundle(string operationId) => Complete<ServerHostData[]>(operationId);
        public OperationData StartCreatePoolEx(string serverId, uint blockSize, uint chunkSize, string poolAlias, string description, string[] physicalDiskIds, int[] physicalDiskTiers, int maxTierNumber, int tierReservedPct, bool deduplicationEnabled) => Start(() => _server.StartCreatePoolEx(serverId, blockSize, chunkSize, poolAlias, description, physicalDiskIds, physicalDiskTiers, maxTierNumber));
        public OperationData StartSetServerOffline(string serverId) => Start(() => _server.StartSetServerState(serverId, ServerState.Offline));
        public ServerHostData CompleteSetServerOffline(string operationId) => Complete<ServerHostData>(operationId);
        public OperationData StartSetServerOnline(string serverId) => Start(() => _server.StartSetServerState(serverId, ServerState.Online));
        public ServerHostData CompleteSetServerOnline(string operationId) => Complete<ServerHostData>(operationId);

        private OperationData Start(Func<object> call) => End<OperationData>(Write(call, null, null));

        private T Complete<T>(string operationId)
        {
            CheckOpen();
            return (T)_server.Complete(operationId);
        }

        #endregion
    }
}
