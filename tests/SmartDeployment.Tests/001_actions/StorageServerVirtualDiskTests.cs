using System;
using System.Linq;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Actions.Update;
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using Xunit;
using static SmartDeployment.Tests.StorageServerActions.StorageServerGroup;

namespace SmartDeployment.Tests.StorageServerActions
{
    /// <summary>
    /// The virtual disks of a storage server group: created in a pool, mirrored across the pair, served to hosts, and
    /// the templates of the pair.
    /// </summary>
    [Collection(ProxmoxSDK.ProxmoxServerCollection.Name)]
    public class StorageServerVirtualDiskTests
    {
        private static readonly DataSize Size = new DataSize(10 * GB);

        private static string CreateMirroredDisk(StorageServerGroup group)
        {
            new PoolInstallAction { ComputerName = group.Address, Credential = Admin }.Execute();
            var disk = new DiskInstallAction { ComputerName = group.Address, Credential = Admin, Name = "vd1", Size = Size, ServerName = group.Server1 }.Execute();
            new DiskAddMirrorInstallAction { ComputerName = group.Address, Credential = Admin, DiskId = disk.DiskId, ServerName = group.Server2 }.Execute();
            return disk.DiskId;
        }

        [Fact]
        public void Creates_a_virtual_disk_mirrors_it_on_the_other_server_and_serves_it_to_a_host()
        {
            using (var group = new StorageServerGroup())
            {
                new PoolInstallAction { ComputerName = group.Address, Credential = Admin }.Execute();
                var install = new DiskInstallAction { ComputerName = group.Address, Credential = Admin, Name = "vd1", Size = Size, ServerName = group.Server1 };
                var created = install.Execute();
                Assert.Equal(ResultState.Passed, created.State);
                Assert.Equal(new[] { group.Server1 }, created.PossibleOwners);
                var disk = group.Proxy.GetVirtualDisks().Single();
                Assert.Equal(VirtualDiskType.NonMirrored, disk.Type);
                Assert.Equal(group.Server(group.Server1).Id, disk.FirstHostId);
                Assert.Equal(created.DiskId, install.Execute().DiskId);

                var mirrored = new DiskAddMirrorInstallAction { ComputerName = group.Address, Credential = Admin, DiskId = created.DiskId, ServerName = group.Server2 }.Execute();
                Assert.Equal(ResultState.Passed, mirrored.State);
                disk = group.Proxy.GetVirtualDisks().Single();
                Assert.Equal(VirtualDiskType.Mirrored, disk.Type);
                Assert.Equal(group.Server(group.Server2).Id, disk.SecondHostId);
                Assert.Equal(ResultState.Passed, new DiskPrerequisite { ComputerName = group.Address, Credential = Admin, Name = "vd1", Size = Size }.Execute().State);
                Assert.Equal(ResultState.Passed, new VirtualDiskOnlinePrerequisite { ComputerName = group.Address, Credential = Admin, DiskId = created.DiskId }.Execute().State);

                // the same name asked with other properties is refused (the message takes more arguments than the
                // action gives: a FormatException comes out)
                Assert.ThrowsAny<Exception>(() => install.Execute());
                Assert.Single(group.Proxy.GetVirtualDisks());

                var client = new RegisterClientInstallAction { ComputerName = group.Address, Credential = Admin, Name = "pve1", Ports = new[] { "iqn.1993-08.org.debian:01:pve1" } }.Execute();
                Assert.Single(client.Ports);
                Assert.Equal(ResultState.Passed, new DiskAssignInstallAction { ComputerName = group.Address, Credential = Admin, DiskId = created.DiskId, HostId = client.Client.Id }.Execute().State);

                // a path from the host to each server of the mirror
                var proxy = group.Proxy;
                var units = proxy.GetLogicalUnits();
                Assert.Equal(2, units.Length);
                var targets = units.Select(u => proxy.GetTargetDevices().Single(d => d.Id == u.VirtualTargetDeviceId).TargetPortId)
                    .Select(id => proxy.GetPorts().OfType<ServerScsiPortData>().Single(p => p.Id == id).PhysicalName);
                Assert.Equal(new[] { "FE1", "FE2" }, targets.OrderBy(t => t));
                Assert.Equal(ResultState.Passed, new ClientConnectionPrerequisite { ComputerName = group.Address, Credential = Admin }.Execute().State);

                // the host loses its paths to a server that stops
                new ServerStopInstallAction { ComputerName = group.Address, Credential = Admin, ServerName = group.Server2 }.Execute();
                var connections = new ClientConnectionPrerequisite { ComputerName = group.Address, Credential = Admin }.Execute();
                Assert.NotEqual(ResultState.Passed, connections.State);
                Assert.Equal("pve1", connections.NotConnectedClients.Single().Alias);
                Assert.Equal(ResultState.Passed, new ClientConnectionPrerequisite { ComputerName = group.Address, Credential = Admin, ServerId = group.Server(group.Server1).Id }.Execute().State);
            }
        }

        [Fact]
        public void A_disk_served_to_a_server_shows_among_its_disks()
        {
            using (var group = new StorageServerGroup())
            {
                var diskId = CreateMirroredDisk(group);
                var server = group.Server(group.Server1);
                Assert.NotEqual(ResultState.Passed, new DiskAssignPrerequisite { ComputerName = group.Address, Credential = Admin, DiskId = diskId, HostId = server.Id }.Execute().State);

                new DiskAssignInstallAction { ComputerName = group.Address, Credential = Admin, DiskId = diskId, HostId = server.Id }.Execute();

                Assert.Equal(ResultState.Passed, new DiskAssignPrerequisite { ComputerName = group.Address, Credential = Admin, DiskId = diskId, HostId = server.Id }.Execute().State);
            }
        }

        [Fact]
        public void Serves_a_mirrored_disk_to_both_its_servers_through_their_iscsi_loopback()
        {
            using (var group = new StorageServerGroup())
            {
                var diskId = CreateMirroredDisk(group);
                var install = new DiskiSCSIAssignLoopInstallAction { ComputerName = group.Address, Credential = Admin, DiskId = diskId };
                var check = new DiskiSCSIAssignLoopPrerequisite { ComputerName = group.Address, Credential = Admin, DiskId = diskId };
                Assert.Throws<DeploymentException>(() => install.Execute());
                Assert.NotEqual(ResultState.Passed, check.Execute().State);

                new PortLoopInstallAction { ComputerName = group.Address, Credential = Admin }.Execute();
                Assert.Equal(ResultState.Passed, install.Execute().State);

                Assert.Equal(ResultState.Passed, check.Execute().State);
                foreach (var server in new[] { group.Server1, group.Server2 })
                {
                    var hostId = group.Server(server).Id;
                    Assert.Equal(ResultState.Passed, new DiskAssignPrerequisite { ComputerName = group.Address, Credential = Admin, DiskId = diskId, HostId = hostId }.Execute().State);
                }
                // a second run finds the paths
                var units = group.Proxy.GetLogicalUnits().Length;
                install.Execute();
                Assert.Equal(units, group.Proxy.GetLogicalUnits().Length);
            }
        }

        [Fact]
        public void Serves_a_mirrored_disk_to_both_its_servers_through_a_fibre_channel_port_looped_to_itself()
        {
            using (var group = new StorageServerGroup(fibrePorts: true))
            {
                var diskId = CreateMirroredDisk(group);

                Assert.Equal(ResultState.Passed, new DiskNullPortAssignLoopInstallAction { ComputerName = group.Address, Credential = Admin, DiskId = diskId }.Execute().State);

                foreach (var server in new[] { group.Server1, group.Server2 })
                {
                    var hostId = group.Server(server).Id;
                    Assert.Equal(ResultState.Passed, new DiskAssignPrerequisite { ComputerName = group.Address, Credential = Admin, DiskId = diskId, HostId = hostId }.Execute().State);
                }
                var devices = group.Proxy.GetTargetDevices();
                Assert.Equal(2, devices.Length);
                Assert.All(devices, d => Assert.Equal(d.InitiatorPortId, d.TargetPortId));
            }
        }

        [Fact]
        public void A_mirror_is_unhealthy_while_a_server_of_the_pair_is_stopped()
        {
            using (var group = new StorageServerGroup())
            {
                var diskId = CreateMirroredDisk(group);
                Assert.Equal(ResultState.Passed, new MirroredDiskHealthPrerequisite { ComputerName = group.Address, Credential = Admin }.Execute().State);

                Assert.Equal(ResultState.Passed, new ServerStopInstallAction { ComputerName = group.Address, Credential = Admin, ServerName = group.Server2 }.Execute().State);
                Assert.Equal(ServerState.Offline, group.Server(group.Server2).State);
                var unhealthy = new MirroredDiskHealthPrerequisite { ComputerName = group.Address, Credential = Admin }.Execute();
                Assert.NotEqual(ResultState.Passed, unhealthy.State);
                Assert.Equal(diskId, unhealthy.UnhealthyDisks.Single().Id);

                Assert.Equal(ResultState.Passed, new ServerStartInstallAction { ComputerName = group.Address, Credential = Admin, ServerName = group.Server2 }.Execute().State);
                Assert.Equal(ServerState.Online, group.Server(group.Server2).State);
                Assert.Equal(ResultState.Passed, new MirroredDiskHealthPrerequisite { ComputerName = group.Address, Credential = Admin }.Execute().State);
            }
        }

        [Fact]
        public void Makes_one_mirrored_template_for_the_pair()
        {
            using (var group = new StorageServerGroup())
            {
                new PoolInstallAction { ComputerName = group.Address, Credential = Admin }.Execute();

                Assert.Equal(ResultState.Passed, new TemplateInstallAction { ComputerName = group.Address, Credential = Admin }.Execute().State);
                new TemplateInstallAction { ComputerName = group.Address, Credential = Admin }.Execute();

                var template = group.Proxy.GetVirtualDiskTemplates().Single();
                var pools = group.Proxy.GetDiskPools();
                Assert.Equal($"SP-{group.Server1}-{group.Server2}", template.Alias);
                Assert.Equal(VirtualDiskType.MultipathMirrored, template.VirtualDiskType);
                Assert.Equal(pools.Select(p => p.Id).OrderBy(i => i), new[] { template.FirstDiskPoolId, template.SecondDiskPoolId }.OrderBy(i => i));
            }
        }
    }
}
