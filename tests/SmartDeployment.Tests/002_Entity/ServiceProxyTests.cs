using System;
using System.Linq;
using System.Net;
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
    }
}
