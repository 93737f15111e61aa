using System;
using System.IO;
using System.Linq;
using System.Net;
using EvveVex.Integrations.Common.Core;
using EvveVex.Integrations.Common.Models.Infrastructure;
using EvveVex.SmartDeployment.Engine.Model;
using EvveVex.SmartDeployment.Templates.ProxmoxGuestOS;
using EvveVex.SmartDeployment.Templates.ProxmoxGuestOS.XmlTemplate;
using SmartDeployment.Tests.ProxmoxSDK;
using Xunit;

namespace SmartDeployment.Tests.Templates
{
    /// <summary>
    /// The Proxmox deployment template against the Proxmox VE API stand-in serving a cluster of two nodes.
    /// </summary>
    [Collection(ProxmoxServerCollection.Name)]
    public class ProxmoxTemplateTests : IDisposable
    {
        private readonly ProxmoxServerFixture _server;

        public ProxmoxTemplateTests(ProxmoxServerFixture server)
        {
            _server = server;
            _server.Serve(TemplateSession.TwoNodes);
        }

        public void Dispose()
        {
            _server.Serve(null);
        }

        [Fact]
        public void Query_data_fills_the_hosts_storages_disks_adapters_and_bridges_of_both_nodes()
        {
            using (var session = new TemplateSession())
            {
                var result = session.ConnectAndQueryData();

                Assert.False(result.IsFaulted);
                Assert.Equal(new[] { "Log in to the Proxmox cluster", "Query the cluster nodes", "Query the storages, disks and networks of the nodes" }, session.Tasks);
                var config = session.Configuration;
                Assert.Equal(new[] { "pve1", "pve2" }, config.Hypervisors.Select(h => h.Name));
                Assert.Equal(new[] { 8, 4 }, config.Hypervisors.Select(h => h.CpuCount));
                Assert.Equal(new[] { "pve1:local-lvm", "pve2:vmdata" }, config.VMStorages.Select(s => s.HypervisorId + ":" + s.Name));
                Assert.Equal(new[] { "pve1:local", "pve2:local" }, config.ISOStorages.Select(s => s.HypervisorId + ":" + s.Name));
                Assert.Equal(900000000000, config.VMStorages.Single(s => s.HypervisorId == "pve2").AvailableSize);
                Assert.Equal(new[] { "pve1:/dev/sdb", "pve1:/dev/sdc", "pve2:/dev/nvme0n1" }, config.AvailableDisks.Select(d => d.HypervisorId + ":" + d.Name));
                Assert.Equal("/dev/disk/by-id/nvme-PVE2-DATA1", config.AvailableDisks.Last().Id_Link);
                Assert.Equal(new[] { "pve1:eno1:vmbr0", "pve1:eno2:", "pve2:enp1s0:vmbr0", "pve2:enp2s0:" },
                    config.PhysicalAdapters.Select(a => $"{a.HypervisorId}:{a.Name}:{a.NetworkBridgeId}"));
                Assert.All(config.NetworkBridges, b => Assert.True(b.IsReadOnly && b.IsManagement && b.Name == "vmbr0"));
                Assert.Equal(new[] { "pve1", "pve2" }, config.NetworkBridges.Select(b => b.HypervisorId));
                // The management bridge's network is the VMs' management network on every node.
                var management = config.Networks.Single();
                Assert.Equal((NetworkType.Management, "127.0.0.0", (byte)8, "127.0.0.254"), (management.NetworkType, management.Network.ToString(), management.Cidr, management.DefaultGateway.ToString()));
                Assert.Equal(new[] { "pve1:vmbr0", "pve2:vmbr0" }, config.NetworkBindings.Select(b => b.HypervisorId + ":" + b.NetworkBridgeId));
            }
        }

        [Theory]
        [InlineData("127.0.0.1", "wrong-password")]
        [InlineData("127.0.0.3", ProxmoxServerFixture.Password)]
        public void A_wrong_password_or_address_faults_the_login_with_its_details(string address, string password)
        {
            using (var session = new TemplateSession())
            {
                var result = session.ConnectAndQueryData(address, password);

                Assert.True(result.IsFaulted);
                var failed = result.Actions.Single(a => a.Result == OperationActionResult.Fail);
                Assert.Equal("Login", failed.Name);
                Assert.False(string.IsNullOrEmpty(failed.Details?.Text));
                Assert.Empty(session.Configuration.Hypervisors);
            }
        }

        /// <summary>
        /// The host, VM and network sections as the wizard's section view models save them.
        /// </summary>
        private static void Configure(IProxmoxGuestOsConfiguration config)
        {
            foreach (var host in config.Hypervisors)
            {
                var vmStorage = config.VMStorages.Single(s => s.HypervisorId == host.Id);
                host.TargetVMStorageDevice = new VMDiskStorageDrive(vmStorage.HypervisorId, vmStorage.Name) { AvailableSize = vmStorage.AvailableSize };
                var isoStorage = config.ISOStorages.Single(s => s.HypervisorId == host.Id);
                host.TargetISOStorageDevice = new ISODiskStorageDrive(isoStorage.HypervisorId, isoStorage.Name) { AvailableSize = isoStorage.AvailableSize };
                host.ComputerName = "SSY-" + host.Name.ToUpperInvariant();
            }
            config.CpuCount = 2;
            config.RamSizeMb = 4096;
            config.TimeZoneId = "UTC";
            config.AutoCreatePool = true;
            config.NetworkBridges = config.NetworkBridges.Concat(new[]
            {
                new NetworkBridgeConfiguration { HypervisorId = "pve2", Id = "B2", Name = "vmbr9", Operation = ConfigurationOperation.Set }
            }).ToArray();
            config.PhysicalAdapters.Single(a => a.Name == "enp2s0").NetworkBridgeId = "B2";
            config.Networks = config.Networks.Concat(new[]
            {
                new NetworkConfiguration { Name = "Target", NetworkType = NetworkType.Target, Network = IPAddress.Parse("10.0.0.0"), Cidr = 24 }
            }).ToArray();
            config.CustomPorts = new[] { new CustomPortConfiguration { HypervisorId = "pve2", NetworkName = "Target", UseExpertMode = true, IpAddress = IPAddress.Parse("10.0.0.12"), VlanId = 7 } };
            config.PoolSettings = new[]
            {
                new PoolConfiguration { HostName = "pve1", SauSize = "128", MaxTier = 1, StorageDevices = { new PoolStorageDeviceItem { Name = "/dev/sdb", Id = "/dev/disk/by-id/ata-PVE1-DATA1", Tier = 1, MaxTier = 1, IsSelected = true, SerialId = "SERIAL1" } } }
            };
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(true, true)]
        public void A_saved_xml_template_loads_back_and_asks_before_loading_its_pool_section(bool savePool, bool loadPool)
        {
            var file = Path.Combine(Path.GetTempPath(), "sd-template-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                using (var session = new TemplateSession())
                {
                    Assert.False(session.ConnectAndQueryData().IsFaulted);
                    Configure(session.Configuration);
                    session.Configuration.SaveToXmlTemplate(path: file, saveExtendedPoolSection: savePool);
                }

                // The deploy verb reads the same file.
                var xml = XmlTemplateReader<ProxmoxXmlConfigurationTemplate>.DeserializeXmlTemplate(file);
                Assert.Equal(ProxmoxGuestOsConfigurationScenario.DeployGuestOS, xml.Scenario);
                Assert.Equal("127.0.0.1", xml.ClusterAddress);
                Assert.Equal(new[] { "pve1:local-lvm:local", "pve2:vmdata:local" }, xml.Hypervisors.Select(h => $"{h.Name}:{h.VMStorage}:{h.ISOStorage}"));
                Assert.Equal(savePool, xml.PoolSettings != null);

                using (var session = new TemplateSession())
                {
                    Assert.False(session.ConnectAndQueryData().IsFaulted);
                    var runs = session.LoadXmlConfiguration(file, loadPool);

                    // Only a pool section is asked about; the question is the BuildConfiguration action failing alone.
                    Assert.Equal(savePool ? new[] { "BuildConfiguration", "" } : new[] { "" }, runs.Select(failed => string.Join(",", failed)));

                    var config = session.Configuration;
                    Assert.Equal(new[] { "pve1:SSY-PVE1:local-lvm:local", "pve2:SSY-PVE2:vmdata:local" },
                        config.Hypervisors.Select(h => $"{h.Id}:{h.ComputerName}:{h.TargetVMStorageDevice.Name}:{h.TargetISOStorageDevice.Name}"));
                    Assert.Equal(900000000000, config.Hypervisors[1].TargetVMStorageDevice.AvailableSize);
                    Assert.Equal((2, 4096, "UTC", true), (config.CpuCount, config.RamSizeMb, config.TimeZoneId, config.AutoCreatePool));
                    Assert.Equal(new[] { "Management", "Target" }, config.Networks.Select(n => n.Name));
                    Assert.Equal("255.255.255.0", config.Networks[1].Netmask.ToString());
                    Assert.Equal(("10.0.0.12", 7), (config.CustomPorts.Single().IpAddress.ToString(), config.CustomPorts.Single().VlanId));
                    Assert.Equal(new[] { "vmbr0", "vmbr0", "vmbr9" }, config.NetworkBridges.Select(b => b.Name));
                    Assert.Equal("B2", config.PhysicalAdapters.Single(a => a.Name == "enp2s0").NetworkBridgeId);
                    Assert.Equal(savePool && loadPool ? "SERIAL1" : null, config.PoolSettings?.Single().StorageDevices.Single().SerialId);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void A_template_naming_a_node_not_in_the_cluster_is_refused_and_changes_no_host()
        {
            var file = Path.Combine(Path.GetTempPath(), "sd-template-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                using (var session = new TemplateSession())
                {
                    Assert.False(session.ConnectAndQueryData().IsFaulted);
                    Configure(session.Configuration);
                    session.Configuration.SaveToXmlTemplate(path: file, saveExtendedPoolSection: false);
                    File.WriteAllText(file, File.ReadAllText(file).Replace("SSY-PVE1", "NEW-PVE1").Replace(">pve2<", ">pve9<"));

                    Assert.Equal("BuildConfiguration", Assert.Single(Assert.Single(session.LoadXmlConfiguration(file, false))));
                    Assert.Equal(new[] { "SSY-PVE1", "SSY-PVE2" }, session.Configuration.Hypervisors.Select(h => h.ComputerName));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void A_missing_xml_template_fails_the_load_without_a_question()
        {
            using (var session = new TemplateSession())
            {
                Assert.False(session.ConnectAndQueryData().IsFaulted);
                var runs = session.LoadXmlConfiguration(Path.Combine(Path.GetTempPath(), "sd-no-such-template.xml"), true);

                Assert.Equal("ReadXmlTemplate", Assert.Single(Assert.Single(runs)));
                Assert.True(session.Configuration.ExpertPoolConfigPopupShown);
            }
        }
    }
}
