using System;
using System.Linq;
using System.Net;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using Xunit;

namespace SmartDeployment.Tests.ProxmoxActions
{
    /// <summary>
    /// The Proxmox post-deployment job on the storage server, against the in-memory storage server of the SDK stand-in.
    /// </summary>
    [Collection(ProxmoxSDK.ProxmoxServerCollection.Name)]
    public class ProxmoxStorageServerTests
    {
        internal static readonly NetworkCredential Admin = new NetworkCredential("administrator", "Secret1!");

        internal static StorageServer StartStorageServer(string address, bool withDisks = false)
        {
            var disks = withDisks ? new[] { new DiskSetup { Serial = "D1", Size = 200UL << 30 } } : new DiskSetup[0];
            return StorageServer.Start(new StorageServerSetup
            {
                Address = address, UserName = Admin.UserName, Password = Admin.Password, OperationMilliseconds = 100,
                Roles = new[] { new RoleData { Id = Guid.NewGuid().ToString(), Alias = "Full Privileges" } },
                Servers = new[] { new ServerSetup { HostName = address + "-ssy1", Disks = disks }, new ServerSetup { HostName = address + "-ssy2" } }
            });
        }

        [Fact]
        public void Sets_the_server_a_proxmox_node_prefers()
        {
            string address = "ssy" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var server = StartStorageServer(address);
            try
            {
                var proxy = ServiceProxy.Connect(address, Admin).StorageProxy;
                proxy.RegisterClientEx("pve1");
                var preferred = proxy.GetServers().Single(s => s.HostName == address + "-ssy2");

                var result = new ProxmoxPreferredServer { ComputerName = address, Credential = Admin, ClientName = "pve1", ServerId = preferred.Id }.Execute();

                Assert.Equal(ResultState.Passed, result.State);
                var client = proxy.GetClients().Single(c => c.HostName == "pve1");
                Assert.Equal(PathPolicy.None, client.PathPolicy);
                Assert.Equal(new[] { preferred.Id }, client.PreferredServerIds);
                Assert.ThrowsAny<InvalidOperationException>(() => new ProxmoxPreferredServer { ComputerName = address, Credential = Admin, ClientName = "pve9", ServerId = preferred.Id }.Execute());
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
