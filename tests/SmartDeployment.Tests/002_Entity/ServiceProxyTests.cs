using System;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Security;
using EvveVex.Executive;
using EvveVex.Executive.ClientProxies;
using EvveVex.SmartDeployment.Common.Executive;
using Xunit;

namespace SmartDeployment.Tests.Executive
{
    /// <summary>
    /// The storage server proxy (ServiceProxy) against the in-memory storage server of the SDK stand-in.
    /// </summary>
    public class ServiceProxyTests : IDisposable
    {
        private const ulong GB = 1UL << 30;
        private readonly string _name = "ssy" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly NetworkCredential _admin = new NetworkCredential("administrator", "Secret1!");
        private StorageServer _server;

        private IBaseServiceAgent<ServiceProxy> Start(string productBuild = "15.0.1000.0")
        {
            ServerSetup Server(int n) => new ServerSetup
            {
                HostName = $"{_name}-{n}",
                Disks = new[]
                {
                    new DiskSetup { Serial = $"BOOT{n}", Size = 100 * GB, IsBootDisk = true },
                    new DiskSetup { Serial = $"D{n}A", Size = 200 * GB },
                    new DiskSetup { Serial = $"D{n}B", Size = 200 * GB }
                },
                Ports = new[] { new PortSetup { PhysicalName = "Ethernet 2", Address = $"10.0.0.{n}" } }
            };
            _server = StorageServer.Start(new StorageServerSetup
            {
                Address = _name, UserName = _admin.UserName, Password = _admin.Password, ProductBuild = productBuild,
                OperationMilliseconds = 300, Roles = new[] { new RoleData { Id = Guid.NewGuid().ToString(), Alias = "Full Privileges" } },
                Accounts = { ["reader"] = "Reader1!" },
                Servers = new[] { Server(1), Server(2) },
                InitiatorPorts = new[] { "iqn.1993-08.org.debian:01:pve1" }
            });
            return ServiceProxy.Connect(_name, _admin);
        }

        public void Dispose()
        {
            _server?.Stop();
        }

        private static ExecutiveStatus Status(Action call) => Assert.Throws<FaultException<ExecutiveError>>(call).Detail.Status;

        private static DiskPoolData CreatePool(ServiceProxy proxy, ServerHostData server)
        {
            var disks = proxy.GetPhysicalDisks().Where(d => d.HostId == server.Id && !d.IsBootDisk).Select(d => d.Id).ToArray();
            return proxy.CreatePool(server.Id, 512, 262144, proxy.GetNextPoolAlias(server.Id), null, disks);
        }

        [Fact]
        public void PoolVirtualDiskServedToClientAndMirrored()
        {
            var proxy = Start().StorageProxy;
            var servers = proxy.GetServers().OrderBy(s => s.HostName).ToArray();
            var pool1 = CreatePool(proxy, servers[0]);
            var pool2 = CreatePool(proxy, servers[1]);
            Assert.Equal("Disk pool 1", pool1.Alias);
            Assert.All(proxy.GetPhysicalDisks().Where(d => d.HostId == servers[0].Id && !d.IsBootDisk), d => Assert.Equal(pool1.Id, d.PoolMemberId));

            var size = new DataSize(50 * GB);
            var first = proxy.CreatePoolLogicalDisk(pool1.Id, PoolVolumeType.Single, size, new DataSize(512), DataSize.Zero, DataSize.Zero, false);
            var disk = proxy.CreateVirtualDiskEx2(new VirtualDiskData { Alias = "vd1", Size = size, Type = VirtualDiskType.Standard }, first.Id, null, null, true);
            var perf = (DiskPoolPerformance)proxy.GetPerformanceByType(new[] { PerformanceType.DiskPool }).Single(p => p.ObjectId == pool1.Id).PerformanceData;
            Assert.Equal(new DataSize(350 * GB), perf.BytesAvailable);

            var client = proxy.RegisterClientEx("pve1");
            var port = proxy.GetPorts().Single(p => p.PortName == "iqn.1993-08.org.debian:01:pve1");
            proxy.AssignPort(client.Id, port.Id);
            var units = proxy.ServeVirtualDisksToHost(client.Id, new[] { disk.Id }, true, null);
            Assert.Equal(first.Id, Assert.Single(units).LogicalDiskId);
            var domain = Assert.Single(proxy.GetTargetDomains());
            Assert.Equal((client.Id, servers[0].Id), (domain.InitiatorHostId, domain.TargetHostId));

            var second = proxy.CreatePoolLogicalDisk(pool2.Id, PoolVolumeType.OnDemandDevice, size, null, DataSize.Zero, DataSize.Zero, false);
            disk = proxy.AddMirror(disk.Id, second.Id, true);
            Assert.Equal((VirtualDiskType.Mirrored, servers[1].Id), (disk.Type, disk.SecondHostId));
            Assert.Equal(2, proxy.ServeVirtualDisksToHost(client.Id, new[] { disk.Id }, true, null).Length);
            Assert.Equal(2, proxy.GetTargetDomains().Length);
            Assert.Equal(VirtualDiskStatus.Online, proxy.GetVirtualDisks().Single().DiskStatus);
        }

        [Fact]
        public void DisksPoolsAndServingKeepTheServersRules()
        {
            var proxy = Start().StorageProxy;
            var server = proxy.GetServers().First();
            var boot = proxy.GetPhysicalDisks().First(d => d.HostId == server.Id && d.IsBootDisk);
            Assert.Equal(ExecutiveStatus.INVALID_PARAMETER, Status(() => proxy.CreatePool(server.Id, 512, 262144, "p", null, new[] { boot.Id })));
            var pool = CreatePool(proxy, server);
            Assert.Equal(ExecutiveStatus.INVALID_PARAMETER, Status(() => CreatePool(proxy, server)));
            Assert.Equal(ExecutiveStatus.INSUFFICIENT_SPACE, Status(() =>
                proxy.CreatePoolLogicalDisk(pool.Id, PoolVolumeType.Single, new DataSize(401 * GB), null, DataSize.Zero, DataSize.Zero, false)));

            var logical = proxy.CreatePoolLogicalDisk(pool.Id, PoolVolumeType.Single, new DataSize(GB), null, DataSize.Zero, DataSize.Zero, false);
            var disk = proxy.CreateVirtualDiskEx2(new VirtualDiskData { Alias = "vd", Size = new DataSize(GB) }, logical.Id, null, null, false);
            Assert.Equal(ExecutiveStatus.INVALID_PARAMETER, Status(() => proxy.DeleteLogicalDisk(logical.Id)));
            var client = proxy.RegisterClientEx("pve1");
            Assert.Equal(ExecutiveStatus.INVALID_PARAMETER, Status(() => proxy.ServeVirtualDisksToHost(client.Id, new[] { disk.Id }, false, null)));

            // served to a server, the virtual disk shows among that server's disks
            proxy.ServeVirtualDisksToHost(server.Id, new[] { disk.Id }, false, null);
            Assert.Contains(proxy.GetPhysicalDisks().OfType<EvveVexDiskData>(), d => d.HostId == server.Id && d.VirtualDiskId == disk.Id);
            Assert.Equal(ExecutiveStatus.INVALID_PARAMETER, Status(() => proxy.DeleteVirtualDisk(disk.Id, true)));
        }

        [Fact]
        public void UnknownIdFails()
        {
            var proxy = Start().StorageProxy;
            Assert.Equal(ExecutiveStatus.OBJECT_NOT_FOUND, Status(() => proxy.SetServerCacheSize("no-such-server", new DataSize(GB))));
            Assert.Equal(ExecutiveStatus.OBJECT_NOT_FOUND, Status(() => proxy.AddMirror("no-such-disk", "no-such-logical-disk", true)));
        }

        [Theory]
        [InlineData("15.0.1000.0")]
        [InlineData("14.0.500.0")]
        public void ServerGoesOfflineAndOnline(string productBuild)
        {
            var proxy = Start(productBuild).StorageProxy;
            var server = proxy.GetServers().First();
            Assert.Equal(ServerState.Offline, proxy.SetServerOffline(server.Id).State);
            Assert.Equal(ServerState.Offline, proxy.GetServers().Single(s => s.Id == server.Id).State);
            Assert.Equal(ExecutiveStatus.SERVER_OFFLINE, Status(() => CreatePool(proxy, server)));
            Assert.Equal(ServerState.Online, proxy.SetServerOnline(server.Id).State);
            Assert.Empty(proxy.GetOperations());
        }

        [Fact]
        public void SupportBundleCollectedFromEachServer()
        {
            var proxy = Start().StorageProxy;
            var servers = proxy.CollectSupportBundle(SupportBundleType.FullBundle);
            Assert.Equal(2, servers.Length);
            Assert.All(servers, s => Assert.Equal(SupportServiceState.Off, s.SupportState));
        }

        [Theory]
        [InlineData("administrator", "wrong")]
        [InlineData("nobody", "Secret1!")]
        [InlineData("reader", "Reader1!")]
        public void WrongCredentialRefused(string user, string password)
        {
            Start();
            Assert.Throws<MessageSecurityException>(() => ServiceProxy.Connect(_name, new NetworkCredential(user, password)));
        }

        [Fact]
        public void UserWithoutRoleReadsButCannotChange()
        {
            var admin = Start().StorageProxy;
            admin.CreateUser("reader", null, null);
            var reader = ServiceProxy.Connect(_name, new NetworkCredential("reader", "Reader1!")).StorageProxy;
            Assert.Equal("reader", reader.GetCurrentUser().Name);
            Assert.Equal(2, reader.GetServers().Length);
            var fault = Assert.Throws<FaultException<ExecutiveError>>(() => reader.RegisterClientEx("pve2"));
            Assert.Equal((ExecutiveStatus.USER_LACKING_RIGHTS, "AuthorizationException"), (fault.Detail.Status, fault.Detail.ErrorType));

            var user = admin.GetUsers().Single(u => u.Name == "reader");
            admin.AssignRole(user.Id, admin.GetRoles().Single().Id);
            Assert.Equal("pve2", reader.RegisterClientEx("pve2").HostName);
        }
    }
}
