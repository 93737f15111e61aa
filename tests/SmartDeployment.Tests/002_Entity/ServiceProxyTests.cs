using System;
using System.Linq;
using System.Net;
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
    [Collection(ProxmoxSDK.ProxmoxServerCollection.Name)]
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
                Servers = new[] { Server(1), Server(2) },
                InitiatorPorts = new[] { "iqn.1993-08.org.debian:01:pve1" }
            });
            return ServiceProxy.Connect(_name, _admin);
        }

        public void Dispose()
        {
            _server?.Stop();
        }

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

        [Theory]
        [InlineData("15.0.1000.0")]
        [InlineData("14.0.500.0")]
        public void ServerGoesOfflineAndOnline(string productBuild)
        {
            var proxy = Start(productBuild).StorageProxy;
            var server = proxy.GetServers().First();
            Assert.Equal(ServerState.Offline, proxy.SetServerOffline(server.Id).State);
            Assert.Equal(ServerState.Offline, proxy.GetServers().Single(s => s.Id == server.Id).State);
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

        [Fact]
        public void WrongCredentialRefused()
        {
            Start();
            Assert.Throws<MessageSecurityException>(() => ServiceProxy.Connect(_name, new NetworkCredential(_admin.UserName, "wrong")));
        }
    }
}
