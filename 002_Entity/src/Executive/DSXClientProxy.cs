/*
 * Wraps a remote storage service behind IStorageServices and turns each Begin/End pair on the
 * underlying Service object into a blocking call, by passing a null callback and state to Begin
 * and handing its result straight to End. A static cache, keyed by a hash of address and
 * credentials, hands out one service agent per connection target. Connect reconnects a cached
 * agent only when its storage proxy reports that it is not connected. Some operations use a
 * Start/Complete form that is identified by an operation id: WaitOperation polls GetOperations
 * until that id reports Finished, and WaitForCondition polls any check every five seconds.
 * PreserveConfiguration and SetServerOffline pair a service call with this kind of polling before
 * they return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Threading;
using EvveVex.Executive;
using EvveVex.Executive.ClientProxies;
using iScsiSessionData = EvveVex.Executive.iScsiSessionData;
using IVersionService = EvveVex.Executive.IVersionService;
using Scsi = EvveVex.Executive.Scsi;

namespace EvveVex.SmartDeployment.Common.Executive
{
    /// <summary>
    /// The Service Proxy connects to the hosted Web Service and passes the calls
    /// through to the virtual appliances.
    /// </summary>
    public class ServiceProxy : BaseStorageServicesProxy, IStorageServices
    {
        #region Constructor

        //Using a cache of dsx service agents to allow session reuse without establishing a new connection as this 
        //results in duplicate monitors being shown on the dashboard
        private static readonly IDictionary<int, IBaseServiceAgent<ServiceProxy>> Cache =
            new Dictionary<int, IBaseServiceAgent<ServiceProxy>>();

        /// <summary>
        /// Default constructor
        /// </summary>
        public ServiceProxy()
        {
        }

        /// <summary>
        /// Constructor to initialize connector
        /// </summary>
        /// <param name="connector"></param>
        public ServiceProxy(IProxyConnector connector) : base(connector)
        {
        }

        #endregion

        #region IStorageServices 
        #region IPublicService implementation

        /// <summary>
        ///     Returns the version data for the service
        /// </summary>
        /// <returns>
        ///     Version data for the service.
        /// </returns>
        VersionData IVersionService.GetVersion()
        {
            // An explicit interface implementation cannot be called by its simple name, so this
            // call resolves to the inherited GetVersion and does not recurse into itself.
            return GetVersion();
        }

        #endregion
        #region IAsyncInteractorService

        /// <inheritdoc />
        public OperationData[] GetOperations()
        {
            // Begin gets no callback or state, and its result goes straight to End, which blocks
            // until the service replies. Every Begin/End method below follows this same
            // synchronous pattern.
            return Service.EndGetOperations(Service.BeginGetOperations(null, null));
        }

        /// <summary>
        /// Fetches a fresh list from GetOperations on every call, so nothing is cached between
        /// lookups.
        /// </summary>
        public OperationData GetOperation(string operationId)
        {
            if (operationId == null)
            {
                throw new ArgumentNullException(nameof(operationId));
            }

            // SingleOrDefault throws InvalidOperationException if two entries share the id. Equals
            // is called on the argument, so an entry whose Id is null simply fails to match.
            var operationData = GetOperations().SingleOrDefault(op => operationId.Equals(op.Id));

            // An id missing from the list is reported as OperationCanceledException rather than as
            // null. Callers such as WaitOperation therefore stop polling by exception when an
            // operation disappears.
            if (operationData == null)
            {
                throw new OperationCanceledException();
            }

            return operationData;
        }

        /// <summary>
        /// Blocks with no upper time limit. It ends only when Finished becomes true or when
        /// GetOperation throws.
        /// </summary>
        public OperationData WaitOperation(string operationId)
        {
            if (operationId == null)
            {
                throw new ArgumentNullException(nameof(operationId));
            }

            // The first check runs before any sleep, so an operation that has already finished
            // returns at once. Each later check waits 500 ms and fetches the whole operation list
            // again, which is about two list fetches per second of waiting.
            var result = GetOperation(operationId);

            while (!result.Finished)
            {
                Thread.Sleep(500);
                result = GetOperation(operationId);
            }

            return result;
        }

        #endregion
        #region IBaseServiceAgent.cs Connection
        /// <summary>
        /// Returns the shared agent for this address and credential pair, creating and caching it
        /// on first use. Example: two calls with the same address, user name and password produce
        /// the same token. The second call gets the first call's agent and connects it only if it
        /// has dropped.
        /// </summary>
        public static IBaseServiceAgent<ServiceProxy> Connect(string netAddress, NetworkCredential credential)
        {
            var token = GetToken(netAddress, credential);
            if (!Cache.TryGetValue(token, out var serviceProxy))
            {
                serviceProxy = ServiceProxyUtilities.CreateServiceAgent<ServiceProxy>();
                // The agent is stored before it is connected. If Connect below throws, the
                // unconnected agent stays cached, and a later call with the same token finds it
                // and tries to connect it again.
                Cache.Add(token, serviceProxy);
            }

            // A cached agent may have been disconnected elsewhere. Checking IsConnected first
            // avoids opening a second session for an agent that is still live.
            if (!serviceProxy.StorageProxy.IsConnected)
            {
                serviceProxy.Connect(netAddress, credential);
            }

            return serviceProxy;
        }

        /// <summary>
        /// Disconnect all currently connected sessions, this potentially impacts other existing instances and as such should 
        /// not form common usage in most scenariors.  In the majority of cases Storage Proxy Manager can be used to establish and persist
        /// connections (which exposes methods to put those connections into pools if desired now that we have support for PowerShell 5.0)
        /// </summary>
        public static void DisconnectAll()
        {
            // Each agent is disconnected before it is disposed. The cache is cleared afterwards,
            // so the next Connect builds fresh agents instead of returning disposed ones.
            foreach (var serviceProxy in Cache.Values)
            {
                serviceProxy.Disconnect();
                serviceProxy.Dispose();
            }

            Cache.Clear();
        }


        /// <summary>
        /// Builds the cache key from the address, a fixed string literal and, when credentials are
        /// given, the user name and password, all joined without separators. It then returns the
        /// string's hash code. With a null credential only the address and the literal contribute,
        /// so every credential-less connection to one address shares one agent.
        /// </summary>
        private static int GetToken(string netAddress, NetworkCredential credential)
        {
            var httpPort = "0xFF";
            var value = $"{netAddress}{httpPort}";
            if (credential != null)
            {
                value += $"{credential.UserName}{credential.Password}";
            }

            return value.GetHashCode();
        }
        #endregion

        #endregion

        #region Service calls

        public iScsiSessionData[] AddTargetPortal(string initiatorId, string address, ushort port)
        {
            return Service.EndAddTargetPortal(Service.BeginAddTargetPortal(initiatorId, address, port, null, null));
        }

        public ScsiPortData AssignPort(string clientId, string portId)
        {
            return Service.EndAssignPort(Service.BeginAssignPort(clientId, portId, null, null));
        }

        public UserData GetCurrentUser()
        {
            return Service.EndGetCurrentUser(Service.BeginGetCurrentUser(null, null));
        }

        public UserData AssignRole(string userId, string roleId)
        {
            return Service.EndAssignRole(Service.BeginAssignRole(userId, roleId, null, null));
        }

        /// <summary>
        /// Starts bundle collection with the flag argument set to false and passes the returned
        /// operation id straight to the Complete call. No WaitOperation polling happens here,
        /// unlike in SetServerOfflineImpl.
        /// </summary>
        public ServerHostData[] CollectSupportBundle(SupportBundleType bundleType)
        {
            return Service.CompleteCollectSupportBundle(Service.StartCollectSupportBundle(bundleType, false).Id);
        }

        public DiskPoolData CreatePool(string serverId, uint blockSize, uint chunkSize, string poolAlias,
            string description, string[] physicalDiskIds)
        {
            return Service.EndCreatePool(Service.BeginCreatePool(serverId, blockSize, chunkSize, poolAlias, description,
                physicalDiskIds, null, null));
        }

        public PoolLogicalDiskData CreatePoolLogicalDisk(string poolId, PoolVolumeType type, DataSize size,
            DataSize sectorSize, DataSize minQuota, DataSize maxQuota, bool encryptionEnabled)
        {
            // DataSize values and the encryption flag are forwarded unchanged, and the proxy
            // itself does not check sizes or quotas before sending them.
            return Service.EndCreatePoolLogicalDisk(Service.BeginCreatePoolLogicalDisk(poolId, type, size, sectorSize,
                minQuota, maxQuota, encryptionEnabled, null, null));
        }

        public VirtualTargetDeviceData CreateTargetDevice(string targetDomainId, ScsiPortNexusData nexus)
        {
            return Service.EndCreateTargetDevice(Service.BeginCreateTargetDevice(targetDomainId, nexus, null, null));
        }

        public VirtualTargetDomainData CreateTargetDomain(string initiatorHostId, string targetHostId)
        {
            return Service.EndCreateTargetDomain(Service.BeginCreateTargetDomain(initiatorHostId, targetHostId, null,
                null));
        }

        public VirtualDiskData CreateVirtualDiskEx2(VirtualDiskData virtualDisk, string firstLogicalDiskId,
            string secondLogicalDiskId, string backupLogicalDiskId, bool addRedundancy,
            string[] assignToUsers = null)
        {
            // assignToUsers defaults to null and is passed to the service as null when omitted.
            // The same holds for sourceLogicalDiskId in AddMirror below.
            return Service.EndCreateVirtualDiskEx2(Service.BeginCreateVirtualDiskEx2(virtualDisk, firstLogicalDiskId,
                secondLogicalDiskId, backupLogicalDiskId, addRedundancy, assignToUsers, null, null));
        }

        public VirtualDiskData AddMirror(string virtualDiskId, string logicalDiskId, bool addRedundancy,
            string sourceLogicalDiskId = null)
        {
            return Service.EndAddMirror(Service.BeginAddMirror(virtualDiskId, logicalDiskId, addRedundancy,
                sourceLogicalDiskId, null, null));
        }

        public UserData CreateUser(string name, string description = null, string emailAddress = null)
        {
            return Service.EndCreateUser(Service.BeginCreateUser(name, description, emailAddress, null, null));
        }

        public void DeleteLogicalDisk(string logicalDiskId)
        {
            // Void service calls still go through End. This makes the call block until the service
            // has finished, and any failure it reports surfaces to the caller here.
            Service.EndDeleteLogicalDisk(Service.BeginDeleteLogicalDisk(logicalDiskId, null, null));
        }

        public void DeleteTargetDevice(string targetDeviceId)
        {
            Service.EndDeleteTargetDevice(Service.BeginDeleteTargetDevice(targetDeviceId, null, null));
        }

        public void DeleteTargetDomain(string targetDomainId)
        {
            Service.EndDeleteTargetDomain(Service.BeginDeleteTargetDomain(targetDomainId, null, null));
        }

        public void DeleteVirtualDisk(string virtualDiskId, bool deleteLogicalDisks)
        {
            Service.EndDeleteVirtualDisk(
                Service.BeginDeleteVirtualDisk(virtualDiskId, deleteLogicalDisks, null, null));
        }

        public DiskPoolData[] GetDiskPools()
        {
            return Service.EndGetDiskPools(Service.BeginGetDiskPools(null, null));
        }

        public ClientHostData[] GetClients()
        {
            return Service.EndGetClients(Service.BeginGetClients(null, null));
        }

        [Obsolete]
        public ClientHostData RegisterClient(string hostName)
        {
            // Delegates to the five-argument overload with no description, a Windows machine type,
            // AsymmetricalAluaOnly path policy and no preferred servers.
            return RegisterClient(hostName, null, ClientMachineType.Windows, PathPolicy.AsymmetricalAluaOnly, null);
        }

        [Obsolete]
        public ClientHostData RegisterClient(string hostName, string description, ClientMachineType type,
            PathPolicy mode, string[] preferredServerIds)
        {
            return Service.EndRegisterClient(
                Service.BeginRegisterClient(hostName, description, type, mode, preferredServerIds, null, null));
        }

        public ClientHostData RegisterClientEx(string hostName)
        {
            // Unlike the obsolete RegisterClient default, this one builds a VMware client with
            // ALUA support and MPIO enabled. It keeps the same AsymmetricalAluaOnly path policy
            // and registers the client with no preferred servers.
            var client = new ClientHostData
            {
                HostName = hostName,
                PathPolicy = PathPolicy.AsymmetricalAluaOnly,
                Type = ClientMachineType.Vmware,
                AluaSupport = true,
                MpioCapable = true
            };

            return RegisterClientEx(client, null);
        }

        public ClientHostData RegisterClientEx(ClientHostData hostData, string[] preferredServerIds)
        {
            // Sends the given host data as is. None of the defaults from the single-argument
            // overload are applied on this path.
            return Service.EndRegisterClientEx(Service.BeginRegisterClientEx(hostData, preferredServerIds, null, null));
        }

        public ClientHostData SetClientProperties(string clientId, string hostName, string description,
            ClientMachineType type, PathPolicy mode, string[] preferredServerIds)
        {
            return Service.EndSetClientProperties(Service.BeginSetClientProperties(clientId, hostName, description,
                type, mode, preferredServerIds, null, null));
        }

        public ScsiPortData[] GetiScsiPorts()
        {
            return Service.EndGetiScsiPorts(Service.BeginGetiScsiPorts(null, null));
        }

        public iScsiSessionData[] GetiScsiSessions()
        {
            return Service.EndGetiScsiSessions(Service.BeginGetiScsiSessions(null, null));
        }

        public LogicalDiskData[] GetLogicalDisks()
        {
            return Service.EndGetLogicalDisks(Service.BeginGetLogicalDisks(null, null));
        }

        public Scsi.LUN GetNextFreeLun(string targetDeviceId)
        {
            return Service.EndGetNextFreeLun(Service.BeginGetNextFreeLun(targetDeviceId, null, null));
        }

        public string GetNextPoolAlias(string serverId)
        {
            return Service.EndGetNextPoolAlias(Service.BeginGetNextPoolAlias(serverId, null, null));
        }

        public ServerHostData[] PreserveConfiguration()
        {
            // After End returns, the method still polls, because completion here is judged by the
            // servers' support state returning to Off.
            var result = Service.EndPreserveConfiguration(Service.BeginPreserveConfiguration(null, null));
            // A 300-second limit gives 60 checks, each after a five-second sleep. The backup
            // therefore has to clear within about five minutes, plus the time the GetServerGroups
            // and GetServers calls take.
            if (!WaitForCondition(
                delegate()
                {
                    // First throws InvalidOperationException if no group is flagged OurGroup. Only
                    // servers whose GroupId equals that group's Id are checked, and All over an
                    // empty set is true, so a group with no listed servers passes on the first
                    // check.
                    var ourGroup = GetServerGroups().First(g => g.OurGroup);
                    return GetServers()
                        .Where(s => s.GroupId.Equals(ourGroup.Id))
                        .All(server => server.SupportState == SupportServiceState.Off);
                }, 300))
            {
                throw new Exception(
                    "Configuration backup timed out. Check that the EvveVex Servers' support state has cleared and re-run this step.");
            }

            return result;
        }

        public ServerHostGroupData ToggleServerGroupSystemManagedMirroringEnabled(string groupId, bool enabled)
        {
            return Service.EndToggleServerGroupSystemManagedMirroringEnabled(
                Service.BeginToggleServerGroupSystemManagedMirroringEnabled(groupId, enabled, null, null));
        }

        public string GetNextVirtualDiskAlias(string baseAlias)
        {
            return Service.EndGetNextVirtualDiskAlias(Service.BeginGetNextVirtualDiskAlias(baseAlias, null, null));
        }

        public VirtualLogicalUnitData[] GetLogicalUnits()
        {
            return Service.EndGetLogicalUnits(Service.BeginGetLogicalUnits(null, null));
        }

        public PartnershipData[] GetPartnerships()
        {
            return Service.EndGetPartnerships(Service.BeginGetPartnerships(null, null));
        }

        public PerformanceData[] GetPerformance(params string[] objectIds)
        {
            // Because of params, calling with no ids sends an empty array. An explicit null
            // argument is passed through as null.
            return Service.EndGetPerformance(Service.BeginGetPerformance(objectIds, null, null));
        }

        public CollectionPointData[] GetPerformanceByType(params PerformanceType[] types)
        {
            return Service.EndGetPerformanceByType(Service.BeginGetPerformanceByType(types, null, null));
        }

        public PhysicalDiskData[] GetPhysicalDisks()
        {
            return Service.EndGetPhysicalDisks(Service.BeginGetPhysicalDisks(null, null));
        }

        public ScsiPortData[] GetPorts()
        {
            return Service.EndGetPorts(Service.BeginGetPorts(null, null));
        }

        public PortConnectionData[] GetPortConnections()
        {
            return Service.EndGetPortConnections(Service.BeginGetPortConnections(null, null));
        }

        public ScsiPortData SetPortProperties(string portId, string alias, string description)
        {
            return Service.EndSetPortProperties(Service.BeginSetPortProperties(portId, alias, description, null,
                null));
        }

        public AsyncReplicationData[] GetAsyncReplications()
        {
            return Service.EndGetAsyncReplications(Service.BeginGetAsyncReplications(null, null));
        }

        public RoleData[] GetRoles()
        {
            return Service.EndGetRoles(Service.BeginGetRoles(null, null));
        }

        public RoleData CreateRole(string alias, string description, PrivilegeSet privileges)
        {
            return Service.EndCreateRole(Service.BeginCreateRole(alias, description, privileges, null, null));
        }

        public ServerHostData[] GetServers()
        {
            return Service.EndGetServers(Service.BeginGetServers(null, null));
        }

        public ServerHostGroupData[] GetServerGroups()
        {
            return Service.EndGetServerGroups(Service.BeginGetServerGroups(null, null));
        }

        public SharedDiskPoolData[] GetSharedDiskPools()
        {
            return Service.EndGetSharedDiskPools(Service.BeginGetSharedDiskPools(null, null));
        }

        public OperationData StartCreatePoolEx(string serverId, uint blockSize, uint chunkSize, string poolAlias,
            string description, string[] physicalDiskIds, int[] physicalDiskTiers, int maxTierNumber,
            int tierReservedPct, bool deduplicationEnabled)
        {
            // Returns as soon as the operation is started. Callers can pass its Id to
            // WaitOperation to block until it finishes.
            return
                Service.StartCreatePoolEx(serverId, blockSize, chunkSize, poolAlias, description, physicalDiskIds,
                    physicalDiskTiers, maxTierNumber, tierReservedPct, deduplicationEnabled);
        }

        public VirtualTargetDeviceData[] GetTargetDevices()
        {
            return Service.EndGetTargetDevices(Service.BeginGetTargetDevices(null, null));
        }

        public VirtualTargetDomainData[] GetTargetDomains()
        {
            return Service.EndGetTargetDomains(Service.BeginGetTargetDomains(null, null));
        }

        public VirtualDiskData[] GetVirtualDisks()
        {
            return Service.EndGetVirtualDisks(Service.BeginGetVirtualDisks(null, null));
        }

        public UserData[] GetUsers()
        {
            return Service.EndGetUsers(Service.BeginGetUsers(null, null));
        }

        public DiskPoolData ImportPool(string poolId)
        {
            return Service.EndImportPool(Service.BeginImportPool(poolId, null, null));
        }

        public iScsiSessionData LoginTarget(string sessionId)
        {
            return Service.EndLoginTarget(Service.BeginLoginTarget(sessionId, null, null));
        }

        public VirtualLogicalUnitData MapLogicalDisk(string logicalDiskId, ScsiPortNexusData nexus,
            Scsi.LUN lun,
            string initiatorHostId, LogicalUnitType mappingType)
        {
            return Service.EndMapLogicalDisk(Service.BeginMapLogicalDisk(logicalDiskId, nexus, lun, initiatorHostId,
                mappingType, null, null));
        }

        public VirtualLogicalUnitData[] ServeVirtualDisksToHost(string hostId, string[] virtualDisks,
            bool addRedundancy, Scsi.LUN startingLun)
        {
            return Service.EndServeVirtualDisksToHost(Service.BeginServeVirtualDisksToHost(hostId, virtualDisks,
                addRedundancy, startingLun, null, null));
        }

        public void CreateVimDiskDataStore(string vimDiskId)
        {
            Service.EndCreateVimDiskDataStore(Service.BeginCreateVimDiskDataStore(vimDiskId, null, null));
        }

        public ClientHostData SetClientCapabilities(string clientId, bool mpio, bool alua)
        {
            return Service.EndSetClientCapabilities(Service.BeginSetClientCapabilities(clientId, mpio, alua, null,
                null));
        }

        public ServerHostData SetServerCacheSize(string serverId, DataSize size)
        {
            return Service.EndSetServerCacheSize(Service.BeginSetServerCacheSize(serverId, size, null, null));
        }

        public ServerHostData SetBackupStorageFolder(string serverId, string backupPath)
        {
            return Service.EndSetBackupStorageFolder(Service.BeginSetBackupStorageFolder(serverId, backupPath, null,
                null));
        }

        public ServerHostData SetServerOffline(string serverId)
        {
            var version = new Version(GetVersion().ProductVersion.Build);
            var method = version < new Version(15, 0, 600)
                ? new Func<string, ServerHostData>(SetServerOfflineLegacyImpl)
                : new Func<string, ServerHostData>(SetServerOfflineImpl);

            return method(serverId);
        }

        private ServerHostData SetServerOfflineImpl(string serverId)
        {
            // Starts the offline change as an operation and blocks in WaitOperation until it is
            // Finished. It then collects the resulting server data with the same id.
            var result = Service.StartSetServerOffline(serverId);
            WaitOperation(result.Id);

            return Service.CompleteSetServerOffline(result.Id);
        }

        private ServerHostData SetServerOfflineLegacyImpl(string serverId)
        {
            // Begin is issued first so the server starts going offline while its state is polled.
            // End, called after the wait, collects the result of this same asynchronous call.
            var asyncResult = Service.BeginSetServerOffline(serverId, null, null);

            // Timeout after 10 minutes if the local server doesn't move to offline
            this.WaitForCondition(
                () => GetServers().Single(server => server.Id == serverId).State == ServerState.Offline, 10 * 60);

            return Service.EndSetServerOffline(asyncResult);
        }

        /// <summary>
        /// Checks only after sleeping, so the condition is never tested at time zero. It returns
        /// true on the first check that passes and false once every check has failed.
        /// </summary>
        private bool WaitForCondition(Func<bool> condition, int timeoutSeconds)
        {
            // The number of checks is timeoutSeconds divided by five, using integer division.
            // Examples: 300 gives 60 checks, 7 gives one, and any value below 5 gives none, so the
            // method returns false without ever calling the condition.
            for (var i = 0; i < (timeoutSeconds / 5); ++i)
            {
                Thread.Sleep(TimeSpan.FromSeconds(5));

                if (condition())
                {
                    return true;
                }
            }

            return false;
        }

        public ServerHostData SetServerOnline(string serverId)
        {
            // Start and Complete are called back to back with the operation id. There is no
            // polling step between them here.
            var result = Service.StartSetServerOnline(serverId);

            return Service.CompleteSetServerOnline(result.Id);
        }

        public ScsiPortData SetServerPortProperties(string portId, ServerPortPropertiesData properties)
        {
            return Service.EndSetServerPortProperties(Service.BeginSetServerPortProperties(portId, properties, null,
                null));
        }

        public void UnmapLogicalDisk(string logicalDiskId, ScsiPortNexusData nexusData)
        {
            Service.EndUnmapLogicalDisk(Service.BeginUnmapLogicalDisk(logicalDiskId, nexusData, null, null));
        }

        public void DeleteClient(string clientId)
        {
            Service.EndDeleteClient(Service.BeginDeleteClient(clientId, null, null));
        }

        public ServerHostData SetHypervisorHost(string serverId, string hostId)
        {
            return Service.EndSetHypervisorHost(Service.BeginSetHypervisorHost(serverId, hostId, null,
                null));
        }

        public VirtualDiskTemplateData[] GetVirtualDiskTemplates()
        {
            return Service.EndGetVirtualDiskTemplates(Service.BeginGetVirtualDiskTemplates(null, null));
        }

        public VirtualDiskTemplateData CreateVirtualDiskTemplate(VirtualDiskTemplateData templateData)
        {
            return Service.EndCreateVirtualDiskTemplate(Service.BeginCreateVirtualDiskTemplate(templateData, null,
                null));
        }

        public ServerHostGroupData SetServerGroupPropertiesEx(string groupId, string alias, string description,
            uint speed,
            string supportBundleRelayAddress, int selfHealingDelay, TelemetrySetting telemetry,
            uint crashRecoveryCount,
            bool CyberResiliencyModeEnabled, string localityId)
        {
            // All ten settings are forwarded by position in the declared order. Swapping two
            // parameters of the same type, such as alias and description, would compile and reach
            // the service unnoticed.
            return Service.EndSetServerGroupPropertiesEx(Service.BeginSetServerGroupPropertiesEx(groupId,
                alias, description, speed, supportBundleRelayAddress, selfHealingDelay,
                telemetry, crashRecoveryCount, CyberResiliencyModeEnabled, localityId, null,
                null));
        }

        #endregion
    }
}
