// Stand-in for a storage server group (SANsymphony) that can't be had: an in-memory server behind
// IAsyncStorageServices. It keeps servers, ports, physical disks, pools, logical and virtual disks, templates, mirrors,
// clients, target domains/devices, logical units, iSCSI sessions, users, roles, long operations and asynchronous
// replications to partner groups; what one call creates the next call returns, an unknown id fails with a fault and a
// wrong credential is refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using EvveVex.Executive.FC;
using EvveVex.Executive.iSCSI;
using EvveVex.Executive.Scsi;

namespace EvveVex.Executive
{
    /// <summary>
    /// An in-memory storage server group.
    /// </summary>
    public class StorageServer
    {
        #region Fields

        private static readonly Dictionary<string, StorageServer> Registry =
            new Dictionary<string, StorageServer>(StringComparer.OrdinalIgnoreCase);
        private static bool _dataFileRead;

        private readonly object _lock = new object();
        private readonly StorageServerSetup _setup;
        private readonly Dictionary<string, string> _accounts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<StorageSession> _sessions = new List<StorageSession>();
        private readonly ServerHostGroupData _group;
        private readonly List<ServerHostData> _servers = new List<ServerHostData>();
        private readonly List<ScsiPortData> _ports = new List<ScsiPortData>();
        private readonly List<PhysicalDiskData> _disks = new List<PhysicalDiskData>();
        private readonly List<DiskPoolData> _pools = new List<DiskPoolData>();
        private readonly List<PoolLogicalDiskData> _logicalDisks = new List<PoolLogicalDiskData>();
        private readonly List<VirtualDiskData> _virtualDisks = new List<VirtualDiskData>();
        private readonly List<VirtualDiskTemplateData> _templates = new List<VirtualDiskTemplateData>();
        private readonly List<ClientHostData> _clients = new List<ClientHostData>();
        private readonly List<VirtualTargetDomainData> _domains = new List<VirtualTargetDomainData>();
        private readonly List<VirtualTargetDeviceData> _devices = new List<VirtualTargetDeviceData>();
        private readonly List<VirtualLogicalUnitData> _units = new List<VirtualLogicalUnitData>();
        private readonly List<iScsiSessionData> _iScsiSessions = new List<iScsiSessionData>();
        private readonly List<UserData> _users = new List<UserData>();
        private readonly List<RoleData> _roles = new List<RoleData>();
        private readonly List<Operation> _operations = new List<Operation>();
        private readonly List<Replication> _replications = new List<Replication>();
        private bool _stopped;

        #endregion

        #region Start, stop and connect

        private StorageServer(StorageServerSetup setup)
        {
            _setup = setup;
            _group = new ServerHostGroupData { Id = NewId(), Alias = setup.GroupAlias, OurGroup = true, Telemetry = TelemetrySetting.Off.ToString() };
            _roles.AddRange(setup.Roles.Select(r => Copy(r)));
            if (setup.UserName != null)
            {
                _accounts[setup.UserName] = setup.Password;
                _users.Add(new UserData { Id = NewId(), Name = setup.UserName, RoleIds = _roles.Select(r => r.Id).ToArray() });
            }
            foreach (var account in setup.Accounts)
            {
                _accounts[account.Key] = account.Value;
            }
            foreach (var serverSetup in setup.Servers)
            {
                AddServerFromSetup(serverSetup);
            }
            _ports.AddRange(setup.InitiatorPorts.Select(name => new ScsiPortData { Id = NewId(), PortName = name, PortType = ScsiPortType.iSCSI, ExtendedCaption = name }));
        }

        /// <summary>
        /// Starts a server group and makes it answer on its address and on the host names and addresses of its
        /// servers. A group that answered there before is stopped.
        /// </summary>
        public static StorageServer Start(StorageServerSetup setup)
        {
            var server = new StorageServer(setup);
            lock (Registry)
            {
                foreach (var address in server.Addresses())
                {
                    if (Registry.TryGetValue(address, out var previous) && previous != server)
                    {
                        previous.Stop();
                    }
                    Registry[address] = server;
                }
            }
            return server;
        }

        /// <summary>
        /// Stops the server group: it no longer answers and its sessions are closed.
        /// </summary>
        public void Stop()
        {
            lock (Registry)
            {
                foreach (var entry in Registry.Where(e => e.Value == this).ToList())
                {
                    Registry.Remove(entry.Key);
                }
            }
            lock (_lock)
            {
                _stopped = true;
                _sessions.ForEach(s => s.Close());
                _sessions.Clear();
            }
        }

        /// <summary>
        /// Finds the server group that answers on an address. On first use, the groups of the data file named by the
        /// EVVEVEX_EXECUTIVE_SERVERS variable (else executive-servers.json beside this assembly) are started.
        /// </summary>
        public static StorageServer Find(string address)
        {
            lock (Registry)
            {
                if (!_dataFileRead)
                {
                    _dataFileRead = true;
                    var path = Environment.GetEnvironmentVariable("EVVEVEX_EXECUTIVE_SERVERS") ??
                               Path.Combine(AppContext.BaseDirectory, "executive-servers.json");
                    if (File.Exists(path))
                    {
                        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                        options.Converters.Add(new JsonStringEnumConverter());
                        foreach (var setup in JsonSerializer.Deserialize<StorageServerSetup[]>(File.ReadAllText(path), options))
                        {
                            Start(setup);
                        }
                    }
                }
                return address != null && Registry.TryGetValue(address, out var server) ? server : null;
            }
        }

        /// <summary>
        /// Logs a user in: the credential must be that of an account of the machines that is a user of the group;
        /// no credential stands for the account the caller runs as.
        /// </summary>
        internal StorageSession Login(NetworkCredential credential)
        {
            var name = credential?.UserName ?? Environment.UserName;
            lock (_lock)
            {
                if (credential != null && !(_accounts.TryGetValue(name, out var password) && password == credential.Password))
                {
                    throw new MessageSecurityException($"The server refused the credential of '{name}'.");
                }
                var user = _users.FirstOrDefault(u => SameAccount(u.Name, name)) ??
                           throw new MessageSecurityException($"'{name}' is not a user of the server group.");
                var session = new StorageSession(this, user.Id);
                _sessions.Add(session);
                return session;
            }
        }

        /// <summary>
        /// Runs one call of a session: the user must still exist, and a call that changes the group needs a role.
        /// </summary>
        internal object Invoke(string userId, bool write, Func<object> call)
        {
            lock (_lock)
            {
                if (_stopped)
                {
                    throw new EndpointNotFoundException("The storage server does not answer.");
                }
                var user = _users.FirstOrDefault(u => u.Id == userId) ??
                           throw new MessageSecurityException("The user of the session no longer exists.");
                if (write && user.RoleIds.Length == 0)
                {
                    throw Fault(ExecutiveStatus.USER_LACKING_RIGHTS, "AuthorizationException", $"'{user.Name}' lacks the rights to change the configuration.");
                }
                return Copy(call());
            }
        }

        private IEnumerable<string> Addresses()
        {
            var addresses = _servers.SelectMany(s => s.IpAddresses.Concat(new[] { s.HostName }));
            return _setup.Address == null ? addresses : addresses.Concat(new[] { _setup.Address });
        }

        private static bool SameAccount(string a, string b)
        {
            return string.Equals(a.Split('\\').Last(), b.Split('\\').Last(), StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Servers and group

        private void AddServerFromSetup(ServerSetup setup)
        {
            var server = new ServerHostData
            {
                Id = NewId(), HostName = setup.HostName, GroupId = _group.Id, State = setup.State,
                CacheSize = new DataSize(setup.CacheSize), InstallPath = setup.InstallPath, ProductBuild = _setup.ProductBuild,
                ProductName = setup.ProductName, ProductType = setup.ProductType, IpAddresses = setup.IpAddresses
            };
            _servers.Add(server);
            _ports.Add(new ServerMSiScsiInitiatorData
            {
                Id = NewId(), HostId = server.Id, PortType = ScsiPortType.iSCSI, PhysicalName = "Microsoft iSCSI Initiator",
                PortName = $"iqn.1991-05.com.microsoft:{setup.HostName.ToLowerInvariant()}",
                ExtendedCaption = $"Microsoft iSCSI Initiator on {setup.HostName}",
                ServerPortProperties = new ServerPortPropertiesData { Role = PortRole.Initiator }
            });
            foreach (var portSetup in setup.Ports)
            {
                ServerScsiPortData port;
                var portName = portSetup.PortName ?? $"iqn.2000-08.com.evvevex:{setup.HostName}-{portSetup.PhysicalName}".ToLowerInvariant();
                switch (portSetup.Type)
                {
                    case ScsiPortType.iSCSI:
                        port = new ServeriScsiPortData
                        {
                            ServerPortProperties = new ServeriScsiPortPropertiesData { Role = portSetup.Role, NodeName = portName },
                            PortConfigInfo = new iScsiPortConfigInfo { PortalsConfig = new[] { new iScsiPortalConfigInfo { Address = portSetup.Address, TcpPort = portSetup.TcpPort } } },
                            IScsiPortStateInfo = new iScsiPortStateInfo { PortalsState = new[] { new iScsiPortalStateInfo { State = PortalState.Ready } } }
                        };
                        break;
                    case ScsiPortType.Fibre:
                        port = new ServerFcPortData { ServerPortProperties = new ServerPortPropertiesData { Role = portSetup.Role }, StateInfo = new FcPortStateInfo() };
                        break;
                    default:
                        port = new ServerScsiPortData { ServerPortProperties = new ServerPortPropertiesData { Role = portSetup.Role } };
                        break;
                }
                port.Id = NewId();
                port.HostId = server.Id;
                port.PortType = portSetup.Type;
                port.PhysicalName = portSetup.PhysicalName;
                port.PortName = portName;
                port.ExtendedCaption = $"{portSetup.PhysicalName} on {setup.HostName}";
                UpdatePortState(port);
                _ports.Add(port);
            }
            var index = 0;
            foreach (var diskSetup in setup.Disks)
            {
                _disks.Add(new PhysicalDiskData
                {
                    Id = NewId(), HostId = server.Id, Size = new DataSize(diskSetup.Size), SectorSize = new DataSize(diskSetup.SectorSize),
                    DiskStatus = diskSetup.Status, PresenceStatus = PresenceStatus.Present, Type = DiskType.Main,
                    InUse = diskSetup.InUse, IsBootDisk = diskSetup.IsBootDisk, Partitioned = diskSetup.Partitioned,
                    Protected = diskSetup.Protected, DiskIndex = index++, InquiryData = new ScsiInquiryData { Serial = diskSetup.Serial }
                });
            }
        }

        internal VersionData GetVersion()
        {
            return new VersionData { ProductVersion = new ProductVersionData { Build = _setup.ProductBuild } };
        }

        /// <summary>
        /// The servers of the group and those of its partner groups, known by their remote ids.
        /// </summary>
        internal ServerHostData[] GetServers() => _servers.Concat(FromPartners(p => p._servers, (p, server) =>
        {
            server.Id = p.RemoteId(server.Id);
            server.GroupId = p._group.Id;
        })).ToArray();

        internal ServerHostGroupData[] GetServerGroups() => new[] { _group }.Concat(FromPartners(p => new[] { p._group }, (p, group) => group.OurGroup = false)).ToArray();

        internal PartnershipData[] GetPartnerships() =>
            Partners().Select(p => new PartnershipData { Id = p._group.Id, GroupId = p._group.Id, HostAddresses = p.Addresses().ToArray() }).ToArray();

        /// <summary>
        /// Joins the servers of the group that answers on a host name to this group.
        /// </summary>
        internal void AddServer(string hostName, bool disableLogin)
        {
            var other = Find(hostName) ?? throw Fault(ExecutiveStatus.OBJECT_NOT_FOUND, "ServerNotFoundException", $"No storage server answers on '{hostName}'.");
            if (other == this)
            {
                throw Fault(ExecutiveStatus.OBJECT_ALREADY_EXISTS, "ObjectExistsException", $"'{hostName}' is already in the server group.");
            }
            other.Stop();
            foreach (var serverSetup in other._setup.Servers)
            {
                AddServerFromSetup(serverSetup);
            }
            lock (Registry)
            {
                foreach (var address in Addresses())
                {
                    Registry[address] = this;
                }
            }
        }

        private ServerHostData Server(string serverId) => Find(_servers, serverId, "server");

        private ServerHostData OnlineServer(string serverId)
        {
            var server = Server(serverId);
            if (server.State != ServerState.Online)
            {
                throw Fault(ExecutiveStatus.SERVER_OFFLINE, "ServerOfflineException", $"Server {server.HostName} is offline.");
            }
            return server;
        }

        internal ServerHostData SetServerCacheSize(string serverId, DataSize size)
        {
            var server = Server(serverId);
            server.CacheSize = Copy(size) ?? throw InvalidParameter("size");
            return server;
        }

        internal ServerHostData SetBackupStorageFolder(string serverId, string backupPath)
        {
            var server = Server(serverId);
            server.BackupStorageFolder = string.IsNullOrWhiteSpace(backupPath) ? throw InvalidParameter("backupPath") : backupPath;
            return server;
        }

        internal ServerHostData SetHypervisorHost(string serverId, string hostId)
        {
            var server = Server(serverId);
            server.HypervisorHostId = Find(_clients, hostId, "client").Id;
            return server;
        }

        internal ServerHostData SetServerOffline(string serverId)
        {
            var server = Server(serverId);
            server.State = ServerState.Offline;
            return server;
        }

        internal ServerHostGroupData SetServerGroupPropertiesEx(string groupId, string alias, string description, uint speed,
            string supportBundleRelayAddress, int selfHealingDelay, TelemetrySetting telemetry, uint crashRecoveryCount,
            bool cyberResiliencyModeEnabled, string localityId)
        {
            var group = Group(groupId);
            group.Alias = string.IsNullOrWhiteSpace(alias) ? throw InvalidParameter("alias") : alias;
            group.Description = description;
            group.RecoverySpeed = speed;
            group.SupportBundleRelayAddress = supportBundleRelayAddress;
            group.SelfHealingDelay = selfHealingDelay;
            group.Telemetry = telemetry.ToString();
            group.CrashRecoveryCount = crashRecoveryCount;
            group.CyberResiliencyModeEnabled = cyberResiliencyModeEnabled;
            group.DefaultServerLocalityId = localityId;
            return group;
        }

        internal ServerHostGroupData ToggleServerGroupSystemManagedMirroringEnabled(string groupId, bool enabled)
        {
            var group = Group(groupId);
            group.SystemManagedMirroringEnabled = enabled;
            return group;
        }

        private ServerHostGroupData Group(string groupId) => Find(new[] { _group }, groupId, "server group");

        /// <summary>
        /// Backs up the configuration: the support service of each server runs until the backup is written.
        /// </summary>
        internal ServerHostData[] PreserveConfiguration()
        {
            CollectFromServers("Preserve configuration");
            return GetServers();
        }

        internal OperationData StartCollectSupportBundle(SupportBundleType bundleType) => CollectFromServers($"Collect support bundle ({bundleType})");

        private OperationData CollectFromServers(string caption)
        {
            var servers = _servers.Where(s => s.State == ServerState.Online).ToList();
            servers.ForEach(s => s.SupportState = SupportServiceState.Collecting);
            return StartOperation(caption, () =>
            {
                servers.ForEach(s => s.SupportState = SupportServiceState.Off);
                return servers.ToArray();
            });
        }

        internal OperationData StartSetServerState(string serverId, ServerState state)
        {
            var server = Server(serverId);
            return StartOperation($"Set server {server.HostName} {state}", () =>
            {
                server.State = state;
                return server;
            });
        }

        #endregion

        #region Long operations

        private sealed class Operation
        {
            public OperationData Data;
            public Task<object> Work;
        }

        private OperationData StartOperation(string caption, Func<object> finish)
        {
            var operation = new Operation { Data = new OperationData { Id = NewId(), Caption = caption } };
            operation.Work = Task.Delay(_setup.OperationMilliseconds).ContinueWith(_ =>
            {
                lock (_lock)
                {
                    try
                    {
                        return finish();
                    }
                    finally
                    {
                        operation.Data.Finished = true;
                    }
                }
            });
            _operations.Add(operation);
            return operation.Data;
        }

        internal OperationData[] GetOperations() => _operations.Select(o => o.Data).ToArray();

        /// <summary>
        /// Waits for an operation to finish and hands out its result; the operation is then gone.
        /// </summary>
        internal object Complete(string operationId)
        {
            Operation operation;
            lock (_lock)
            {
                operation = _operations.FirstOrDefault(o => o.Data.Id == operationId) ??
                            throw Fault(ExecutiveStatus.OBJECT_NOT_FOUND, "ObjectNotFoundException", $"Operation {operationId} does not exist.");
            }
            try
            {
                var result = operation.Work.GetAwaiter().GetResult();
                lock (_lock)
                {
                    return Copy(result);
                }
            }
            finally
            {
                lock (_lock)
                {
                    _operations.Remove(operation);
                }
            }
        }

        #endregion

        #region Physical disks and pools

        internal PhysicalDiskData[] GetPhysicalDisks() => _disks.ToArray();

        internal void ReleaseDisk(string diskId) => Find(_disks, diskId, "physical disk").Protected = false;

        internal DiskPoolData[] GetDiskPools() => _pools.ToArray();

        internal SharedDiskPoolData[] GetSharedDiskPools() => new SharedDiskPoolData[0];

        internal string GetNextPoolAlias(string serverId)
        {
            Server(serverId);
            return NextAlias("Disk pool", _pools.Where(p => p.ServerId == serverId).Select(p => p.Alias));
        }

        internal DiskPoolData CreatePool(string serverId, uint blockSize, uint chunkSize, string poolAlias, string description, string[] physicalDiskIds)
        {
            var server = OnlineServer(serverId);
            var disks = PoolDisks(server, poolAlias, physicalDiskIds);
            var pool = new DiskPoolData
            {
                Id = NewId(), ServerId = server.Id, Alias = poolAlias, Description = description, SectorSize = new DataSize(blockSize),
                ChunkSize = new DataSize((ulong)chunkSize * blockSize), PoolStatus = DiskPoolStatus.Running
            };
            disks.ForEach(d => d.PoolMemberId = pool.Id);
            _pools.Add(pool);
            return pool;
        }

        internal OperationData StartCreatePoolEx(string serverId, uint blockSize, uint chunkSize, string poolAlias, string description,
            string[] physicalDiskIds, int[] physicalDiskTiers, int maxTierNumber)
        {
            PoolDisks(OnlineServer(serverId), poolAlias, physicalDiskIds);
            if (physicalDiskTiers == null || physicalDiskTiers.Length != physicalDiskIds.Length || physicalDiskTiers.Any(t => t > maxTierNumber))
            {
                throw InvalidParameter("physicalDiskTiers");
            }
            return StartOperation($"Create pool {poolAlias}", () => CreatePool(serverId, blockSize, chunkSize, poolAlias, description, physicalDiskIds));
        }

        /// <summary>
        /// The disks a new pool takes: disks of its server that are not in a pool, in use, partitioned or the boot disk.
        /// </summary>
        private List<PhysicalDiskData> PoolDisks(ServerHostData server, string poolAlias, string[] physicalDiskIds)
        {
            if (string.IsNullOrWhiteSpace(poolAlias) || physicalDiskIds == null || physicalDiskIds.Length == 0)
            {
                throw InvalidParameter(physicalDiskIds == null || physicalDiskIds.Length == 0 ? "physicalDiskIds" : "poolAlias");
            }
            if (_pools.Any(p => p.ServerId == server.Id && p.Alias.Equals(poolAlias, StringComparison.OrdinalIgnoreCase)))
            {
                throw Fault(ExecutiveStatus.OBJECT_ALREADY_EXISTS, "ObjectExistsException", $"Pool {poolAlias} already exists on {server.HostName}.");
            }
            var disks = physicalDiskIds.Select(id => Find(_disks, id, "physical disk")).ToList();
            var unusable = disks.FirstOrDefault(d => d.HostId != server.Id || d is EvveVexDiskData || !string.IsNullOrEmpty(d.PoolMemberId) || d.InUse || d.IsBootDisk || d.Partitioned);
            if (unusable != null)
            {
                throw Fault(ExecutiveStatus.INVALID_PARAMETER, "DiskInUseException", $"Physical disk {unusable.InquiryData?.Serial ?? unusable.Id} can't be added to a pool of {server.HostName}.");
            }
            return disks;
        }

        internal DiskPoolData ImportPool(string poolId)
        {
            var pool = Find(_pools, poolId, "pool");
            if (pool.PoolStatus != DiskPoolStatus.Foreign)
            {
                throw Fault(ExecutiveStatus.INVALID_PARAMETER, "PoolNotForeignException", $"Pool {pool.Alias} is not foreign.");
            }
            pool.PoolStatus = DiskPoolStatus.Running;
            return pool;
        }

        /// <summary>
        /// Bytes of a pool not taken by its fully allocated (Single) logical disks.
        /// </summary>
        private DataSize BytesAvailable(DiskPoolData pool)
        {
            var capacity = _disks.Where(d => d.PoolMemberId == pool.Id).Aggregate(0UL, (sum, d) => sum + d.Size.Value);
            var allocated = _logicalDisks.Where(l => l.PoolId == pool.Id && l.Type == PoolVolumeType.Single).Aggregate(0UL, (sum, l) => sum + l.Size.Value);
            return new DataSize(capacity - allocated);
        }

        internal PerformanceData[] GetPerformance(string[] objectIds)
        {
            return (objectIds ?? new string[0]).Select(id => (PerformanceData)new DiskPoolPerformance { BytesAvailable = BytesAvailable(Find(_pools, id, "pool")) }).ToArray();
        }

        internal CollectionPointData[] GetPerformanceByType(PerformanceType[] types)
        {
            var poolTypes = new[] { PerformanceType.DiskPool, PerformanceType.DiskPoolGrossDataPerformance, PerformanceType.DiskPoolNetDataPerformance };
            types = types ?? new PerformanceType[0];
            var pools = types.Any(poolTypes.Contains)
                ? _pools.Select(p => new CollectionPointData { ObjectId = p.Id, PerformanceData = new DiskPoolPerformance { BytesAvailable = BytesAvailable(p) } })
                : new CollectionPointData[0];
            var replications = types.Contains(PerformanceType.AsyncReplication)
                ? _replications.Select(r => new CollectionPointData { ObjectId = r.Data.Id, PerformanceData = new ReplicationPerformance { InitializationPercentage = r.InitializationPercentage(_setup.OperationMilliseconds) } })
                : new CollectionPointData[0];
            return pools.Concat(replications).ToArray();
        }

        #endregion

        #region Asynchronous replication

        private sealed class Replication
        {
            public AsyncReplicationData Data;
            public StorageServer Partner;
            public DateTime Started;

            /// <summary>
            /// The initial copy to the partner takes the time of a long operation.
            /// </summary>
            public int InitializationPercentage(int operationMilliseconds) =>
                (int)Math.Min(100, (DateTime.UtcNow - Started).TotalMilliseconds * 100 / Math.Max(1, operationMilliseconds));
        }

        /// <summary>
        /// Replicates a virtual disk of this group to a virtual disk of another group, set up by a test (no call of Smart
        /// Deployment creates one): the groups become partners, and the replication initializes in the time of a long
        /// operation. <paramref name="license"/> is the state of the automatic asynchronous replication licence.
        /// </summary>
        public AsyncReplicationData ReplicateAsync(string virtualDiskId, StorageServer partner, string partnerVirtualDiskId, LicenseSettingState license)
        {
            lock (_lock)
            {
                lock (partner._lock)
                {
                    var disk = Find(_virtualDisks, virtualDiskId, "virtual disk");
                    var remote = Find(partner._virtualDisks, partnerVirtualDiskId, "virtual disk");
                    var data = new AsyncReplicationData
                    {
                        Id = NewId(), Caption = $"{disk.Alias} to {remote.Alias}", FirstServerId = disk.FirstHostId, FirstVirtualDiskId = disk.Id,
                        SecondServerId = partner.RemoteId(remote.FirstHostId), SecondVirtualDiskId = partner.RemoteId(remote.Id), IsActiveSide = true,
                        AutoAsyncReplicationLicense = license
                    };
                    _replications.Add(new Replication { Data = data, Partner = partner, Started = DateTime.UtcNow });
                    return Copy(data);
                }
            }
        }

        internal AsyncReplicationData[] GetAsyncReplications() => _replications.Select(r => r.Data).ToArray();

        /// <summary>
        /// The id under which partner groups know an object of this group.
        /// </summary>
        private string RemoteId(string id) => $"{_group.Id}:{id}";

        private IEnumerable<StorageServer> Partners() => _replications.Select(r => r.Partner).Distinct();

        /// <summary>
        /// Copies of objects of the partner groups, as this group shows them.
        /// </summary>
        private IEnumerable<T> FromPartners<T>(Func<StorageServer, IEnumerable<T>> items, Action<StorageServer, T> remote)
        {
            return Partners().SelectMany(p =>
            {
                lock (p._lock)
                {
                    return items(p).Select(item =>
                    {
                        var copy = Copy(item);
                        remote(p, copy);
                        return copy;
                    }).ToList();
                }
            });
        }

        #endregion

        #region Logical and virtual disks

        internal LogicalDiskData[] GetLogicalDisks() => _logicalDisks.ToArray();

        internal PoolLogicalDiskData CreatePoolLogicalDisk(string poolId, PoolVolumeType type, DataSize size, DataSize sectorSize,
            DataSize minQuota, DataSize maxQuota, bool encryptionEnabled)
        {
            var pool = Find(_pools, poolId, "pool");
            OnlineServer(pool.ServerId);
            if (size == null || size.Value == 0)
            {
                throw InvalidParameter("size");
            }
            if (type == PoolVolumeType.Single && BytesAvailable(pool) < size)
            {
                throw Fault(ExecutiveStatus.INSUFFICIENT_SPACE, "InsufficientSpaceException", $"Pool {pool.Alias} has not {size} bytes available.");
            }
            var logicalDisk = new PoolLogicalDiskData
            {
                Id = NewId(), PoolId = pool.Id, ServerHostId = pool.ServerId, Type = type, Size = Copy(size), SectorSize = Copy(sectorSize ?? pool.SectorSize)
            };
            _logicalDisks.Add(logicalDisk);
            return logicalDisk;
        }

        internal void DeleteLogicalDisk(string logicalDiskId)
        {
            var logicalDisk = Find(_logicalDisks, logicalDiskId, "logical disk");
            if (logicalDisk.VirtualDiskId != null)
            {
                throw Fault(ExecutiveStatus.INVALID_PARAMETER, "LogicalDiskInUseException", $"Logical disk {logicalDiskId} belongs to a virtual disk.");
            }
            _logicalDisks.Remove(logicalDisk);
        }

        internal VirtualDiskData[] GetVirtualDisks()
        {
            foreach (var disk in _virtualDisks)
            {
                // online with every copy, offline with none, else the redundancy has failed
                var online = _servers.Count(s => (s.Id == disk.FirstHostId || s.Id == disk.SecondHostId) && s.State == ServerState.Online);
                var copies = disk.SecondHostId == null ? 1 : 2;
                disk.DiskStatus = online == copies ? VirtualDiskStatus.Online : online == 0 ? VirtualDiskStatus.Offline : VirtualDiskStatus.RedundancyFailed;
            }
            // and the partners' disks that are replicas of ours
            var replicas = FromPartners(p => p._virtualDisks.Where(d => _replications.Any(r => r.Partner == p && r.Data.SecondVirtualDiskId == p.RemoteId(d.Id))), (p, disk) =>
            {
                disk.Id = p.RemoteId(disk.Id);
                disk.FirstHostId = p.RemoteId(disk.FirstHostId);
                disk.SecondHostId = disk.SecondHostId == null ? null : p.RemoteId(disk.SecondHostId);
            });
            return _virtualDisks.Concat(replicas).ToArray();
        }

        internal string GetNextVirtualDiskAlias(string baseAlias) => NextAlias(baseAlias, _virtualDisks.Select(d => d.Alias));

        internal VirtualDiskData CreateVirtualDiskEx2(VirtualDiskData virtualDisk, string firstLogicalDiskId, string secondLogicalDiskId,
            string backupLogicalDiskId, bool addRedundancy, string[] assignToUsers)
        {
            if (virtualDisk == null || string.IsNullOrWhiteSpace(virtualDisk.Alias) || virtualDisk.Size == null || virtualDisk.Size.Value == 0)
            {
                throw InvalidParameter("virtualDisk");
            }
            if (_virtualDisks.Any(d => d.Alias.Equals(virtualDisk.Alias, StringComparison.OrdinalIgnoreCase)))
            {
                throw Fault(ExecutiveStatus.OBJECT_ALREADY_EXISTS, "ObjectExistsException", $"Virtual disk {virtualDisk.Alias} already exists.");
            }
            var logicalDisks = new[] { firstLogicalDiskId, secondLogicalDiskId, backupLogicalDiskId }
                .Where(id => id != null).Select(id => FreeLogicalDisk(id, virtualDisk.Size)).ToList();
            if (logicalDisks.Count == 0)
            {
                throw InvalidParameter("firstLogicalDiskId");
            }
            var id = NewId();
            var disk = new VirtualDiskData
            {
                Id = id, Alias = virtualDisk.Alias, Description = virtualDisk.Description, Size = Copy(virtualDisk.Size),
                SectorSize = Copy(virtualDisk.SectorSize ?? logicalDisks[0].SectorSize), Type = virtualDisk.Type,
                FirstHostId = logicalDisks[0].ServerHostId, SecondHostId = logicalDisks.Count > 1 ? logicalDisks[1].ServerHostId : null,
                ScsiDeviceIdString = "60030D90" + id.Replace("-", "").Substring(0, 24).ToUpperInvariant()
            };
            logicalDisks.ForEach(l => l.VirtualDiskId = disk.Id);
            _virtualDisks.Add(disk);
            return disk;
        }

        /// <summary>
        /// Adds a logical disk on another server as the mirror of a virtual disk.
        /// </summary>
        internal VirtualDiskData AddMirror(string virtualDiskId, string logicalDiskId, bool addRedundancy, string sourceLogicalDiskId)
        {
            var disk = Find(_virtualDisks, virtualDiskId, "virtual disk");
            var logicalDisk = FreeLogicalDisk(logicalDiskId, disk.Size);
            if (disk.SecondHostId != null)
            {
                throw Fault(ExecutiveStatus.INVALID_PARAMETER, "MirrorExistsException", $"Virtual disk {disk.Alias} is already mirrored.");
            }
            if (logicalDisk.ServerHostId == disk.FirstHostId)
            {
                throw Fault(ExecutiveStatus.INVALID_PARAMETER, "InvalidMirrorException", $"The mirror of {disk.Alias} must be on another server.");
            }
            OnlineServer(logicalDisk.ServerHostId);
            logicalDisk.VirtualDiskId = disk.Id;
            disk.SecondHostId = logicalDisk.ServerHostId;
            if (disk.Type == VirtualDiskType.Standard || disk.Type == VirtualDiskType.NonMirrored || disk.Type == VirtualDiskType.BYOD)
            {
                disk.Type = VirtualDiskType.Mirrored;
            }
            return disk;
        }

        private PoolLogicalDiskData FreeLogicalDisk(string logicalDiskId, DataSize size)
        {
            var logicalDisk = Find(_logicalDisks, logicalDiskId, "logical disk");
            if (logicalDisk.VirtualDiskId != null || logicalDisk.Size < size)
            {
                throw Fault(ExecutiveStatus.INVALID_PARAMETER, "InvalidLogicalDiskException", $"Logical disk {logicalDiskId} is in use or smaller than {size} bytes.");
            }
            return logicalDisk;
        }

        internal void DeleteVirtualDisk(string virtualDiskId, bool deleteLogicalDisks)
        {
            var disk = Find(_virtualDisks, virtualDiskId, "virtual disk");
            var logicalDisks = _logicalDisks.Where(l => l.VirtualDiskId == disk.Id).ToList();
            if (_units.Any(u => logicalDisks.Any(l => l.Id == u.LogicalDiskId)))
            {
                throw Fault(ExecutiveStatus.INVALID_PARAMETER, "VirtualDiskServedException", $"Virtual disk {disk.Alias} is served to hosts.");
            }
            logicalDisks.ForEach(l => l.VirtualDiskId = null);
            if (deleteLogicalDisks)
            {
                _logicalDisks.RemoveAll(logicalDisks.Contains);
            }
            _virtualDisks.Remove(disk);
        }

        internal void CreateVimDiskDataStore(string vimDiskId) => Find(_virtualDisks, vimDiskId, "virtual disk");

        internal VirtualDiskTemplateData[] GetVirtualDiskTemplates() => _templates.ToArray();

        internal VirtualDiskTemplateData CreateVirtualDiskTemplate(VirtualDiskTemplateData templateData)
        {
            if (templateData == null || string.IsNullOrWhiteSpace(templateData.Alias))
            {
                throw InvalidParameter("templateData");
            }
            if (_templates.Any(t => t.Alias.Equals(templateData.Alias, StringComparison.OrdinalIgnoreCase)))
            {
                throw Fault(ExecutiveStatus.OBJECT_ALREADY_EXISTS, "ObjectExistsException", $"Template {templateData.Alias} already exists.");
            }
            Find(_pools, templateData.FirstDiskPoolId, "pool");
            if (templateData.SecondDiskPoolId != null)
            {
                Find(_pools, templateData.SecondDiskPoolId, "pool");
            }
            var template = Copy(templateData);
            template.Id = NewId();
            _templates.Add(template);
            return template;
        }

        #endregion

        #region Clients and ports

        internal ClientHostData[] GetClients() => _clients.ToArray();

        internal ClientHostData RegisterClient(string hostName, string description, ClientMachineType type, PathPolicy mode, string[] preferredServerIds)
        {
            return RegisterClientEx(new ClientHostData { HostName = hostName, Description = description, Type = type, PathPolicy = mode }, preferredServerIds);
        }

        internal ClientHostData RegisterClientEx(ClientHostData hostData, string[] preferredServerIds)
        {
            if (hostData == null || string.IsNullOrWhiteSpace(hostData.HostName))
            {
                throw InvalidParameter("hostData");
            }
            if (_clients.Any(c => c.HostName.Equals(hostData.HostName, StringComparison.OrdinalIgnoreCase)))
            {
                throw Fault(ExecutiveStatus.OBJECT_ALREADY_EXISTS, "ObjectExistsException", $"Client {hostData.HostName} already exists.");
            }
            var client = Copy(hostData);
            client.Id = NewId();
            client.PreferredServerIds = PreferredServers(preferredServerIds);
            _clients.Add(client);
            return client;
        }

        internal ClientHostData SetClientProperties(string clientId, string hostName, string description, ClientMachineType type, PathPolicy mode, string[] preferredServerIds)
        {
            var client = Find(_clients, clientId, "client");
            client.HostName = string.IsNullOrWhiteSpace(hostName) ? throw InvalidParameter("hostName") : hostName;
            client.Description = description;
            client.Type = type;
            client.PathPolicy = mode;
            client.PreferredServerIds = PreferredServers(preferredServerIds);
            return client;
        }

        private string[] PreferredServers(string[] serverIds) => (serverIds ?? new string[0]).Select(id => Server(id).Id).ToArray();

        internal ClientHostData SetClientCapabilities(string clientId, bool mpio, bool alua)
        {
            var client = Find(_clients, clientId, "client");
            client.MpioCapable = mpio;
            client.AluaSupport = alua;
            return client;
        }

        internal void DeleteClient(string clientId)
        {
            var client = Find(_clients, clientId, "client");
            if (_domains.Any(d => d.InitiatorHostId == client.Id))
            {
                throw Fault(ExecutiveStatus.INVALID_PARAMETER, "ClientServedException", $"Virtual disks are served to {client.HostName}.");
            }
            _ports.Where(p => p.HostId == client.Id).ToList().ForEach(p => p.HostId = null);
            _clients.Remove(client);
        }

        internal ScsiPortData[] GetPorts() => _ports.ToArray();

        internal ScsiPortData[] GetiScsiPorts() => _ports.Where(p => p.PortType == ScsiPortType.iSCSI).ToArray();

        /// <summary>
        /// Gives a client the initiator port that it logs in with.
        /// </summary>
        internal ScsiPortData AssignPort(string clientId, string portId)
        {
            var client = Find(_clients, clientId, "client");
            var port = Find(_ports, portId, "port");
            if (port is ServerScsiPortData || (port.HostId != null && port.HostId != client.Id))
            {
                throw Fault(ExecutiveStatus.INVALID_PARAMETER, "PortAssignedException", $"Port {port.PortName} belongs to another host.");
            }
            port.HostId = client.Id;
            return port;
        }

        internal ScsiPortData SetPortProperties(string portId, string alias, string description)
        {
            var port = Find(_ports, portId, "port");
            port.Alias = string.IsNullOrWhiteSpace(alias) ? throw InvalidParameter("alias") : alias;
            port.Description = description;
            return port;
        }

        internal ScsiPortData SetServerPortProperties(string portId, ServerPortPropertiesData properties)
        {
            var port = Find(_ports, portId, "port") as ServerScsiPortData ?? throw InvalidParameter("portId");
            if (properties == null || (port is ServeriScsiPortData && !(properties is ServeriScsiPortPropertiesData iScsi && !string.IsNullOrWhiteSpace(iScsi.NodeName))))
            {
                throw InvalidParameter("properties");
            }
            port.ServerPortProperties = Copy(properties);
            if (properties is ServeriScsiPortPropertiesData iScsiProperties)
            {
                port.PortName = iScsiProperties.NodeName;
            }
            UpdatePortState(port);
            return port;
        }

        private static void UpdatePortState(ServerScsiPortData port)
        {
            if (port is ServerFcPortData fibre)
            {
                fibre.StateInfo.State = port.ServerPortProperties.Role.HasFlag(PortRole.Target) ? PortState.Target : PortState.NotReady;
            }
        }

        internal void RescanServerPorts(string serverId) => OnlineServer(serverId);

        #endregion

        #region iSCSI sessions

        internal iScsiSessionData[] GetiScsiSessions() => _iScsiSessions.ToArray();

        /// <summary>
        /// Lets a server's iSCSI initiator discover the targets of a portal; a session per target, not yet logged in.
        /// </summary>
        internal iScsiSessionData[] AddTargetPortal(string initiatorId, string address, ushort port)
        {
            var initiator = Find(_ports, initiatorId, "port") as ServerMSiScsiInitiatorData ?? throw InvalidParameter("initiatorId");
            var targets = _ports.OfType<ServeriScsiPortData>()
                .Where(p => p.PresenceStatus == PresenceStatus.Present && p.PortConfigInfo.PortalsConfig.Any(c => c.Address == address && c.TcpPort == port))
                .ToList();
            if (targets.Count == 0)
            {
                throw Fault(ExecutiveStatus.OBJECT_NOT_FOUND, "PortalNotFoundException", $"No iSCSI target answers on {address}:{port}.");
            }
            return targets.Select(target =>
            {
                var session = _iScsiSessions.FirstOrDefault(s => s.Target.InitiatorId == initiator.Id && s.Target.TargetName == target.PortName);
                if (session == null)
                {
                    session = new iScsiSessionData { Id = NewId(), Target = new iScsiTargetData { InitiatorId = initiator.Id, TargetName = target.PortName } };
                    _iScsiSessions.Add(session);
                }
                return session;
            }).ToArray();
        }

        internal iScsiSessionData LoginTarget(string sessionId)
        {
            var session = Find(_iScsiSessions, sessionId, "iSCSI session");
            session.Connected = true;
            return session;
        }

        #endregion

        #region Serving

        internal VirtualTargetDomainData[] GetTargetDomains() => _domains.ToArray();

        internal VirtualTargetDeviceData[] GetTargetDevices() => _devices.ToArray();

        internal VirtualLogicalUnitData[] GetLogicalUnits() => _units.ToArray();

        internal VirtualTargetDomainData CreateTargetDomain(string initiatorHostId, string targetHostId)
        {
            var target = Server(targetHostId);
            var initiatorId = _servers.Any(s => s.Id == initiatorHostId) ? initiatorHostId : Find(_clients, initiatorHostId, "host").Id;
            if (_domains.Any(d => d.InitiatorHostId == initiatorId && d.TargetHostId == target.Id))
            {
                throw Fault(ExecutiveStatus.OBJECT_ALREADY_EXISTS, "ObjectExistsException", "The target domain already exists.");
            }
            var domain = new VirtualTargetDomainData { Id = NewId(), InitiatorHostId = initiatorId, TargetHostId = target.Id };
            _domains.Add(domain);
            return domain;
        }

        internal VirtualTargetDeviceData CreateTargetDevice(string targetDomainId, ScsiPortNexusData nexus)
        {
            var domain = Find(_domains, targetDomainId, "target domain");
            var initiator = Find(_ports, nexus?.InitiatorPortId, "port");
            var target = Find(_ports, nexus.TargetPortId, "port");
            if (initiator.HostId != domain.InitiatorHostId || target.HostId != domain.TargetHostId)
            {
                throw Fault(ExecutiveStatus.INVALID_PARAMETER, "InvalidNexusException", "The ports are not those of the hosts of the target domain.");
            }
            if (_devices.Any(d => d.TargetDomainId == domain.Id && d.InitiatorPortId == initiator.Id && d.TargetPortId == target.Id))
            {
                throw Fault(ExecutiveStatus.OBJECT_ALREADY_EXISTS, "ObjectExistsException", "The target device already exists.");
            }
            var device = new VirtualTargetDeviceData { Id = NewId(), TargetDomainId = domain.Id, InitiatorPortId = initiator.Id, TargetPortId = target.Id };
            _devices.Add(device);
            return device;
        }

        internal void DeleteTargetDevice(string targetDeviceId)
        {
            var device = Find(_devices, targetDeviceId, "target device");
            if (_units.Any(u => u.VirtualTargetDeviceId == device.Id))
            {
                throw Fault(ExecutiveStatus.INVALID_PARAMETER, "TargetDeviceInUseException", "Logical units are mapped on the target device.");
            }
            _devices.Remove(device);
        }

        internal void DeleteTargetDomain(string targetDomainId)
        {
            var domain = Find(_domains, targetDomainId, "target domain");
            if (_devices.Any(d => d.TargetDomainId == domain.Id))
            {
                throw Fault(ExecutiveStatus.INVALID_PARAMETER, "TargetDomainInUseException", "The target domain has target devices.");
            }
            _domains.Remove(domain);
        }

        internal LUN GetNextFreeLun(string targetDeviceId)
        {
            var device = Find(_devices, targetDeviceId, "target device");
            var used = _units.Where(u => u.VirtualTargetDeviceId == device.Id).Select(u => u.Lun.Value).ToList();
            ushort lun = 0;
            while (used.Contains(lun))
            {
                lun++;
            }
            return new LUN(lun);
        }

        internal VirtualLogicalUnitData MapLogicalDisk(string logicalDiskId, ScsiPortNexusData nexus, LUN lun, string initiatorHostId, LogicalUnitType mappingType)
        {
            var logicalDisk = Find(_logicalDisks, logicalDiskId, "logical disk");
            var device = _devices.FirstOrDefault(d => d.InitiatorPortId == nexus?.InitiatorPortId && d.TargetPortId == nexus.TargetPortId &&
                                                      _domains.Any(t => t.Id == d.TargetDomainId && t.InitiatorHostId == initiatorHostId))
                         ?? throw Fault(ExecutiveStatus.OBJECT_NOT_FOUND, "ObjectNotFoundException", "No target device joins the ports of the nexus.");
            if (mappingType == LogicalUnitType.iSCSI && _ports.First(p => p.Id == device.InitiatorPortId).PortType != ScsiPortType.iSCSI)
            {
                throw Fault(ExecutiveStatus.INVALID_PARAMETER, "InvalidMappingTypeException", "An iSCSI mapping needs an iSCSI initiator port.");
            }
            // the unit is a disk, whatever the transport of the mapping
            return Map(logicalDisk, device, lun, LogicalUnitType.Disk);
        }

        private VirtualLogicalUnitData Map(PoolLogicalDiskData logicalDisk, VirtualTargetDeviceData device, LUN lun, LogicalUnitType type)
        {
            if (logicalDisk.VirtualDiskId == null)
            {
                throw Fault(ExecutiveStatus.INVALID_PARAMETER, "LogicalDiskNotInUseException", $"Logical disk {logicalDisk.Id} belongs to no virtual disk.");
            }
            if (_units.Any(u => u.VirtualTargetDeviceId == device.Id && (u.LogicalDiskId == logicalDisk.Id || u.Lun.Value == lun.Value)))
            {
                throw Fault(ExecutiveStatus.OBJECT_ALREADY_EXISTS, "ObjectExistsException", $"LUN {lun} or the logical disk is already mapped on the target device.");
            }
            var unit = new VirtualLogicalUnitData { Id = NewId(), LogicalDiskId = logicalDisk.Id, VirtualTargetDeviceId = device.Id, Lun = Copy(lun), Type = type };
            _units.Add(unit);
            var hostId = _domains.First(d => d.Id == device.TargetDomainId).InitiatorHostId;
            var server = _servers.FirstOrDefault(s => s.Id == hostId);
            if (server != null && !_disks.OfType<EvveVexDiskData>().Any(d => d.HostId == hostId && d.VirtualDiskId == logicalDisk.VirtualDiskId))
            {
                // a virtual disk served to a server shows among that server's disks
                var disk = _virtualDisks.First(v => v.Id == logicalDisk.VirtualDiskId);
                var index = _disks.Where(d => d.HostId == hostId).Select(d => d.DiskIndex).DefaultIfEmpty(-1).Max() + 1;
                _disks.Add(new EvveVexDiskData
                {
                    Id = NewId(), HostId = hostId, VirtualDiskId = disk.Id, Size = Copy(disk.Size), SectorSize = Copy(disk.SectorSize),
                    DiskStatus = PhysicalDiskStatus.Online, PresenceStatus = PresenceStatus.Present, Type = DiskType.Main, InUse = true,
                    DiskIndex = index, SystemName = $@"\\.\PHYSICALDRIVE{index}", InquiryData = new ScsiInquiryData { Serial = disk.ScsiDeviceIdString }
                });
            }
            return unit;
        }

        internal void UnmapLogicalDisk(string logicalDiskId, ScsiPortNexusData nexusData)
        {
            var logicalDisk = Find(_logicalDisks, logicalDiskId, "logical disk");
            var units = _units.Where(u => u.LogicalDiskId == logicalDisk.Id && _devices.Any(d => d.Id == u.VirtualTargetDeviceId &&
                                          d.InitiatorPortId == nexusData?.InitiatorPortId && d.TargetPortId == nexusData.TargetPortId)).ToList();
            if (units.Count == 0)
            {
                throw Fault(ExecutiveStatus.OBJECT_NOT_FOUND, "ObjectNotFoundException", $"Logical disk {logicalDiskId} is not mapped on that nexus.");
            }
            _units.RemoveAll(units.Contains);
            _disks.RemoveAll(d => d is EvveVexDiskData served && served.VirtualDiskId == logicalDisk.VirtualDiskId && !_units.Any(u =>
                _logicalDisks.Any(l => l.Id == u.LogicalDiskId && l.VirtualDiskId == served.VirtualDiskId) &&
                _domains.Any(t => t.InitiatorHostId == served.HostId && _devices.Any(v => v.Id == u.VirtualTargetDeviceId && v.TargetDomainId == t.Id))));
        }

        /// <summary>
        /// Serves virtual disks to a host: for each server that holds a logical disk of a virtual disk, a path from
        /// each initiator port of the host to each target port of the server, with the logical disk mapped on it.
        /// </summary>
        internal VirtualLogicalUnitData[] ServeVirtualDisksToHost(string hostId, string[] virtualDisks, bool addRedundancy, LUN startingLun)
        {
            var isServer = _servers.Any(s => s.Id == hostId);
            if (!isServer)
            {
                Find(_clients, hostId, "host");
            }
            var initiators = _ports.Where(p => p.HostId == hostId && (!isServer || p is ServerMSiScsiInitiatorData)).ToList();
            var units = new List<VirtualLogicalUnitData>();
            foreach (var disk in (virtualDisks ?? new string[0]).Select(id => Find(_virtualDisks, id, "virtual disk")))
            {
                var served = units.Count;
                foreach (var logicalDisk in _logicalDisks.Where(l => l.VirtualDiskId == disk.Id && (addRedundancy || l.ServerHostId == disk.FirstHostId)).ToList())
                {
                    var targets = _ports.OfType<ServerScsiPortData>().Where(p => p.HostId == logicalDisk.ServerHostId && p.PresenceStatus == PresenceStatus.Present &&
                                                                                 p.ServerPortProperties.Role.HasFlag(PortRole.Target)).ToList();
                    if (initiators.Count == 0 || targets.Count == 0)
                    {
                        continue;
                    }
                    var domain = _domains.FirstOrDefault(d => d.InitiatorHostId == hostId && d.TargetHostId == logicalDisk.ServerHostId)
                                 ?? CreateTargetDomain(hostId, logicalDisk.ServerHostId);
                    foreach (var initiator in initiators)
                    {
                        foreach (var target in targets)
                        {
                            var device = _devices.FirstOrDefault(d => d.TargetDomainId == domain.Id && d.InitiatorPortId == initiator.Id && d.TargetPortId == target.Id)
                                         ?? CreateTargetDevice(domain.Id, new ScsiPortNexusData { InitiatorPortId = initiator.Id, TargetPortId = target.Id });
                            var unit = _units.FirstOrDefault(u => u.VirtualTargetDeviceId == device.Id && u.LogicalDiskId == logicalDisk.Id);
                            if (unit == null)
                            {
                                var lun = startingLun != null && !_units.Any(u => u.VirtualTargetDeviceId == device.Id && u.Lun.Value == startingLun.Value)
                                    ? startingLun
                                    : GetNextFreeLun(device.Id);
                                unit = Map(logicalDisk, device, lun, LogicalUnitType.Disk);
                            }
                            units.Add(unit);
                        }
                    }
                }
                if (units.Count == served)
                {
                    throw Fault(ExecutiveStatus.INVALID_PARAMETER, "NoPathException", $"No path joins the host to the servers of virtual disk {disk.Alias}.");
                }
            }
            return units.ToArray();
        }

        /// <summary>
        /// A connection for each path, down while the target's server is offline; a path from a server's iSCSI initiator
        /// is connected once it is logged in.
        /// </summary>
        internal PortConnectionData[] GetPortConnections()
        {
            return _devices.Select(d =>
            {
                var initiator = _ports.First(p => p.Id == d.InitiatorPortId);
                var target = _ports.OfType<ServerScsiPortData>().First(p => p.Id == d.TargetPortId);
                var connected = target.PresenceStatus == PresenceStatus.Present && _servers.Any(s => s.Id == target.HostId && s.State == ServerState.Online) &&
                                (!(initiator is ServerMSiScsiInitiatorData) ||
                                _iScsiSessions.Any(s => s.Connected && s.Target.InitiatorId == initiator.Id && s.Target.TargetName == target.PortName));
                return new PortConnectionData { PortAId = d.TargetPortId, PortBId = d.InitiatorPortId, Connected = connected };
            }).ToArray();
        }

        #endregion

        #region Users and roles

        internal UserData GetUser(string userId) => Find(_users, userId, "user");

        internal UserData[] GetUsers() => _users.ToArray();

        internal RoleData[] GetRoles() => _roles.ToArray();

        internal UserData CreateUser(string name, string description, string emailAddress)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw InvalidParameter("name");
            }
            if (_users.Any(u => SameAccount(u.Name, name)))
            {
                throw Fault(ExecutiveStatus.OBJECT_ALREADY_EXISTS, "ObjectExistsException", $"User {name} already exists.");
            }
            var user = new UserData { Id = NewId(), Name = name, Description = description, EmailAddress = emailAddress, RoleIds = new string[0] };
            _users.Add(user);
            return user;
        }

        internal UserData AssignRole(string userId, string roleId)
        {
            var user = Find(_users, userId, "user");
            var role = Find(_roles, roleId, "role");
            user.RoleIds = user.RoleIds.Union(new[] { role.Id }).ToArray();
            return user;
        }

        internal RoleData CreateRole(string alias, string description, PrivilegeSet privileges)
        {
            if (string.IsNullOrWhiteSpace(alias) || _roles.Any(r => r.Alias.Equals(alias, StringComparison.OrdinalIgnoreCase)))
            {
                throw Fault(ExecutiveStatus.OBJECT_ALREADY_EXISTS, "ObjectExistsException", $"Role {alias} exists or has no name.");
            }
            var role = new RoleData { Id = NewId(), Alias = alias, Description = description, Privileges = privileges };
            _roles.Add(role);
            return role;
        }

        #endregion

        #region Helpers

        private static string NewId() => Guid.NewGuid().ToString();

        private static string NextAlias(string baseAlias, IEnumerable<string> taken)
        {
            var aliases = new HashSet<string>(taken, StringComparer.OrdinalIgnoreCase);
            var n = 1;
            while (aliases.Contains($"{baseAlias} {n}"))
            {
                n++;
            }
            return $"{baseAlias} {n}";
        }

        private static T Find<T>(IEnumerable<T> items, string id, string what) where T : Identifiable
        {
            return items.FirstOrDefault(i => id != null && i.Id == id) ??
                   throw Fault(ExecutiveStatus.OBJECT_NOT_FOUND, "ObjectNotFoundException", $"The {what} with id '{id}' does not exist.");
        }

        private static FaultException<ExecutiveError> InvalidParameter(string name)
        {
            return Fault(ExecutiveStatus.INVALID_PARAMETER, "ArgumentException", $"Invalid value of parameter {name}.");
        }

        private static FaultException<ExecutiveError> Fault(ExecutiveStatus status, string errorType, string message)
        {
            return new FaultException<ExecutiveError>(new ExecutiveError { Status = status, ErrorType = errorType, Message = message }, new FaultReason(message));
        }

        private static readonly MethodInfo CloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// A deep copy of data: callers get and give copies, as over the wire.
        /// </summary>
        private static T Copy<T>(T value) => (T)CopyObject(value);

        private static object CopyObject(object value)
        {
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return value;
            }
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (var i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(CopyObject(array.GetValue(i)), i);
                }
                return copy;
            }
            var clone = CloneMethod.Invoke(value, null);
            foreach (var property in value.GetType().GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0 && !p.PropertyType.IsValueType))
            {
                property.SetValue(clone, CopyObject(property.GetValue(value)));
            }
            return clone;
        }

        #endregion
    }
}
