using System;
using System.IO;
using System.Linq;
using EvveVex.Executive;
using EvveVex.Executive.Scsi;
using EvveVex.Integrations.Common.Core;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.Integrations.Common.Models.Infrastructure;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common;
using EvveVex.SmartDeployment.Engine.Model;
using EvveVex.SmartDeployment.Templates.ProxmoxGuestOS;
using SmartDeployment.Tests.ProxmoxSDK;
using Xunit;

namespace SmartDeployment.Tests.Templates
{
    /// <summary>
    /// BuildWorkflow and Deploy of two VMs on two nodes, called as Cluster.Deploy calls them, against the Proxmox VE API
    /// stand-in, the node shell stand-in (both nodes' shells are this machine's) and the storage server SDK stand-in: a
    /// group whose servers answer at the VMs' management addresses, as the product installed by the VMs' setup would.
    /// </summary>
    [Collection(ProxmoxServerCollection.Name)]
    public class ProxmoxDeployTests : IDisposable
    {
        private readonly ProxmoxServerFixture _server;
        private readonly TemplateSession _session;
        private readonly string _image = Path.Combine(Path.GetTempPath(), "sd-win-" + Guid.NewGuid().ToString("N") + ".iso");
        private readonly StorageServer _storageServer;
        private readonly string _pluginFolder = Path.Combine(Path.GetTempPath(), "sd-plugin-" + Guid.NewGuid().ToString("N"));
        private static readonly System.Net.NetworkCredential Administrator = new System.Net.NetworkCredential("Administrator", "Passw0rd!");

        public ProxmoxDeployTests(ProxmoxServerFixture server)
        {
            _server = server;
            _server.Serve(TemplateSession.TwoNodes);
            File.WriteAllBytes(_image, new byte[4096]);

            _session = new TemplateSession();
            Assert.False(_session.ConnectAndQueryData(password: "pvenode-test", user: "pvenode@pam").IsFaulted);
            var config = _session.Configuration;
            foreach (var host in config.Hypervisors)
            {
                var vmStorage = config.VMStorages.Single(s => s.HypervisorId == host.Id);
                host.TargetVMStorageDevice = new VMDiskStorageDrive(host.Id, vmStorage.Name) { AvailableSize = vmStorage.AvailableSize };
                host.TargetISOStorageDevice = new ISODiskStorageDrive(host.Id, "local");
                host.ComputerName = "SSY-" + host.Name.ToUpperInvariant();
            }
            config.CpuCount = 2;
            config.RamSizeMb = 4096;
            config.DiskMaxSizeBytes = 64UL << 30;
            config.TimeZoneId = "UTC";
            config.AdministratorPassword = "Passw0rd!".ToSecureString();
            config.DcsAdminPassword = "Passw0rd!".ToSecureString();
            config.SysprepIsoPath = _image;
            config.SysprepImageName = "Windows Server 2022 SERVERDATACENTER";
            config.TimeoutInMinutes = 1;
            config.Networks.Single().DnsServers = new[] { System.Net.IPAddress.Parse("127.0.0.53") };
            config.Networks = config.Networks.Concat(new[] { new NetworkConfiguration { Name = "Target", NetworkType = NetworkType.Target, Network = System.Net.IPAddress.Parse("10.0.0.0"), Cidr = 24 } }).ToArray();
            // An isolated network on a bridge the deploy creates on each node's free adapter, with the node's initiator address.
            config.Networks = config.Networks.Concat(new[] { new NetworkConfiguration { Name = "Isolated", NetworkType = NetworkType.Isolated, Network = System.Net.IPAddress.Parse("10.1.0.0"), Cidr = 24 } }).ToArray();
            config.NetworkBridges = config.NetworkBridges.Concat(config.Hypervisors.Select(h => new NetworkBridgeConfiguration { HypervisorId = h.Id, Id = "new", Name = "vmbr1", Operation = ConfigurationOperation.Set })).ToArray();
            foreach (var adapter in config.PhysicalAdapters.Where(a => a.NetworkBridgeId == null))
                adapter.NetworkBridgeId = "new";
            config.NetworkBindings = config.NetworkBindings.Concat(config.Hypervisors.SelectMany(h => new[]
            {
                new NetworkBinding { HypervisorId = h.Id, NetworkName = "Target", NetworkBridgeId = "vmbr0" },
                new NetworkBinding { HypervisorId = h.Id, NetworkName = "Isolated", NetworkBridgeId = "new" }
            })).ToArray();
            config.CustomPorts = config.Hypervisors.SelectMany((h, i) => new[]
            {
                new CustomPortConfiguration { HypervisorId = h.Id, NetworkName = "Management", UseExpertMode = true, IpAddress = System.Net.IPAddress.Parse("127.0.1." + (i + 1)) },
                new CustomPortConfiguration { HypervisorId = h.Id, NetworkName = "Target", UseExpertMode = true, IpAddress = System.Net.IPAddress.Parse("10.0.0.1" + (i + 1)), VlanId = 20 },
                new CustomPortConfiguration { HypervisorId = h.Id, NetworkName = "Isolated", UseExpertMode = true, InitiatorIP = System.Net.IPAddress.Parse("10.1.0.1" + (i + 1)) }
            }).ToArray();
            config.AutoCreatePool = true;
            config.PoolSettings = config.Hypervisors.Select(h => new PoolConfiguration
            {
                HostName = h.Id, SauSize = "256", MaxTier = 2,
                StorageDevices = config.AvailableDisks.Where(d => d.HypervisorId == h.Id).Select((d, i) => new PoolStorageDeviceItem
                {
                    Name = d.Name, Id = d.Id_Link, Tier = i + 1, MaxTier = 2, IsSelected = true, SerialId = $"{h.Id.ToUpperInvariant()}D{i}"
                }).ToList()
            }).ToArray();
            // The plugin installer that stubs/ProxmoxNodeShell/setup.sh builds, under a name of this test's own: the node's /tmp
            // is this machine's, where other tests upload ssy-plugin.deb.
            config.PluginInstallerPath = Path.Combine(_pluginFolder, "sd-plugin-" + Guid.NewGuid().ToString("N") + ".deb");
            Directory.CreateDirectory(_pluginFolder);
            File.Copy("/opt/pve-node-standin/ssy-plugin.deb", config.PluginInstallerPath);

            // The storage servers the VMs' setup installs (with the DcsAdmin account): each has the pool disks passed through
            // with their serials, and the nodes' initiators are logged in.
            _storageServer = StorageServer.Start(new StorageServerSetup
            {
                UserName = Administrator.UserName, Password = Administrator.Password, OperationMilliseconds = 50, Accounts = { ["DcsAdmin"] = "Passw0rd!" },
                Roles = new[]
                {
                    new RoleData { Id = "DAD4B92D-BFC8-4628-A313-51D8B2F57083", Alias = "Full Privileges" },
                    new RoleData { Id = "B1210FAD-5DAC-4a7b-B3D6-EEB8DFFE1F7A", Alias = "Read Only" },
                    new RoleData { Id = "E1077253-9FD3-4460-A39A-7A13AF1E885E", Alias = "VVol Managers" }
                },
                Servers = config.Hypervisors.Select((h, i) => new ServerSetup
                {
                    HostName = h.ComputerName, IpAddresses = new[] { "127.0.1." + (i + 1) },
                    Disks = new[] { new DiskSetup { Serial = "BOOT", Size = 64UL << 30, IsBootDisk = true, Status = PhysicalDiskStatus.FailoverReserve } }
                        .Concat(config.PoolSettings[i].StorageDevices.Select(d => new DiskSetup { Serial = d.SerialId, Size = 100UL << 30, Status = PhysicalDiskStatus.FailoverReserve })).ToArray(),
                    // 001's server port actions find a port by its physical name in the whole group: the names differ here.
                    Ports = new[] { new PortSetup { PhysicalName = "Ethernet " + (i + 2), Address = "10.0.0.1" + (i + 1), Role = PortRole.None } }
                }).ToArray()
            });
            var proxy = ServiceProxy.Connect("127.0.1.1", Administrator).StorageProxy;
            foreach (var node in new[] { "pve1", "pve2" })
                proxy.RegisterClientEx(node);
        }

        public void Dispose()
        {
            _session.Dispose();
            _storageServer.Stop();
            File.Delete(_image);
            Directory.Delete(_pluginFolder, true);
            _server.Serve(null);
        }

        /// <summary>
        /// Cluster.Deploy's BuildWorkflow loop: the user answers the nslookup question with <paramref name="skip"/>.
        /// </summary>
        private string[] BuildWorkflow(bool skip)
        {
            var failedNames = new System.Collections.Generic.List<string>();
            while (true)
            {
                _session.TemplateProgress.Reset();
                var result = _session.TemplateCtrl.BuildWorkflow().Result;
                var failed = result.Actions.Where(a => a.Result == OperationActionResult.Fail).ToArray();
                failedNames.Add(string.Join(",", failed.Select(a => a.Name)));
                if (failed.Length == 1 && failed[0].Name == "NslookupVmNames" && skip && !_session.Configuration.SkipNslookupValidation)
                {
                    _session.Configuration.SkipNslookupValidation = true;
                    continue;
                }
                return failedNames.ToArray();
            }
        }

        [Fact]
        public void Build_workflow_fails_at_the_nslookup_of_unknown_vm_names_and_at_a_node_without_the_free_memory()
        {
            Assert.Equal(new[] { "NslookupVmNames" }, BuildWorkflow(false));
            Assert.Equal(new[] { "NslookupVmNames", "" }, BuildWorkflow(true));

            // pve2 has 16 GB of memory, 15 GB of it free.
            _session.Configuration.RamSizeMb = 15000;
            Assert.Equal(new[] { "proxmoxCPUandRAMprerequisite" }, BuildWorkflow(true));
        }

        [Fact]
        public void Deploys_a_vm_on_each_node_with_progress_per_server()
        {
            _session.Configuration.SkipNslookupValidation = true;
            Assert.Equal(new[] { "" }, BuildWorkflow(false));

            _session.TemplateProgress.Reset();
            var progress = new System.Collections.Generic.List<double>();
            _session.TemplateProgress.ProgressChanged += progress.Add;
            var result = _session.TemplateCtrl.Deploy().Result;

            Assert.False(result.IsFaulted, string.Join(" ", result.Actions.Where(a => a.IsBad).Select(a => a.Name + ": " + a.Details?.Text)));
            Assert.Equal(100, progress.Last());
            var tasks = _session.TemplateProgress.ParallelTasks;
            Assert.Equal(new[] { "SSY-PVE1:100", "SSY-PVE2:100" }, tasks.Select(t => $"{t.Name}:{t.Progress}").OrderBy(t => t));
            Assert.All(tasks, t => Assert.Equal("ProxmoxUnmountIsoImages", t.LastRunningOrFirstFailedAction.Name));

            var client = ProxmoxClusterClient.GetClient();
            foreach (var node in new[] { "pve1", "pve2" })
            {
                var vm = new EvveVex.SmartDeployment.Actions.ProxmoxGuestOs.QueryProxmoxSettings { ComputerName = node }.Execute().VirtualMachines.Single();
                Assert.Equal("SSY-" + node.ToUpperInvariant(), vm.Name);
                var config = client.Vms.GetVmConfig(node, vm.VmId.ToString()).Result.ResponseContent.data.Single();
                Assert.Equal(("2", "4096", "virtio-scsi-single"), (config.GetString("cores"), config.GetString("memory"), config.GetString("scsihw")));
                Assert.StartsWith("virtio=", config.GetString("net0"));
                Assert.Contains("bridge=vmbr0", config.GetString("net0"));
                Assert.Contains("bridge=vmbr0,tag=20", config.GetString("net1"));
                Assert.Contains("bridge=vmbr1", config.GetString("net2"));
                Assert.Equal("none,media=cdrom", config.GetString("ide1"));
                Assert.Contains($",serial={node.ToUpperInvariant()}D0", config.GetString("scsi0"));
                var volumes = client.Storage.ListStorageContent(node, "local").Result.ResponseContent.data.Select(c => c.GetString("volid")).ToArray();
                Assert.Contains("local:iso/" + Path.GetFileName(_image), volumes);
                Assert.Contains($"local:iso/autounattend-ssy-{node}.iso", volumes);
                var bridge = new EvveVex.SmartDeployment.Actions.ProxmoxGuestOs.QueryProxmoxSettings { ComputerName = node }.Execute().Bridges.Single(b => b.Name == "vmbr1");
                Assert.Equal((true, node == "pve1" ? "eno2" : "enp2s0", "10.1.0.1" + node.Substring(3), "255.255.255.0"), (bridge.Active, bridge.BridgePorts, bridge.Address, bridge.Netmask));
            }

            // The storage servers: DcsAdmin, the target ports, a pool of the chosen disks with their tiers, each node
            // preferring its own VM's server; the storage class on the nodes.
            var storage = ServiceProxy.Connect("127.0.1.2", Administrator).StorageProxy;
            Assert.Contains(storage.GetUsers(), u => u.Name == "DcsAdmin");
            Assert.All(storage.GetPorts().OfType<ServeriScsiPortData>(), p => Assert.Equal(PortRole.Target, p.ServerPortProperties.Role));
            var pools = storage.GetDiskPools();
            for (var i = 0; i < 50 && pools.Length < 2; i++, System.Threading.Thread.Sleep(100))
                pools = storage.GetDiskPools();
            Assert.Equal(2, pools.Length);
            Assert.All(pools, p => Assert.Equal(256UL << 20, p.ChunkSize.Value));
            var servers = storage.GetServers();
            Assert.All(storage.GetClients(), c => Assert.Equal(servers.Single(s => s.HostName == "SSY-" + c.HostName.ToUpperInvariant()).Id, c.PreferredServerIds.Single()));
            Assert.Contains("\tportal 127.0.1.1,127.0.1.2\n\tusername DcsAdmin\n", File.ReadAllText("/var/lib/pve-node-standin/storage.cfg"));
        }

        [Fact]
        public void The_deploy_verb_builds_the_workflow_from_the_xml_template_alone()
        {
            var file = Path.Combine(Path.GetTempPath(), "sd-deploy-" + Guid.NewGuid().ToString("N") + ".xml");
            _session.Configuration.SaveToXmlTemplate(path: file, saveExtendedPoolSection: true);
            try
            {
                using (var unattended = new TemplateSession())
                {
                    // What MainWindow.LoadSettingsForProxmoxGuestOsTemplate sets for the deploy verb; nothing loads the file.
                    Assert.False(unattended.ConnectAndQueryData(password: "pvenode-test", user: "pvenode@pam").IsFaulted);
                    var config = unattended.Configuration;
                    config.AdministratorPassword = "Passw0rd!".ToSecureString();
                    config.DcsAdminPassword = "Passw0rd!".ToSecureString();
                    config.SysprepIsoPath = _image;
                    config.XmlConfigurationPath = file;
                    config.SkipNslookupValidation = true;
                    config.LoadExpertPoolConfigEnabled = true;
                    config.ExpertPoolConfigPopupShown = true;

                    var result = unattended.TemplateCtrl.BuildWorkflow().Result;

                    Assert.False(result.IsFaulted, string.Join(" ", result.Actions.Where(a => a.IsBad).Select(a => a.Name + ": " + a.Details?.Text)));
                    Assert.Equal(new[] { "SSY-PVE1:local-lvm", "SSY-PVE2:vmdata" }, config.Hypervisors.Select(h => h.ComputerName + ":" + h.VMStorage));
                    Assert.Equal("PVE2D0", config.PoolSettings[1].StorageDevices[0].SerialId);
                    Assert.Equal(2, unattended.TemplateCtrl.Template.Actions["Deploy"].Children.Count);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void A_failing_action_faults_the_deploy_with_its_details()
        {
            _session.Configuration.SkipNslookupValidation = true;
            Assert.Equal(new[] { "" }, BuildWorkflow(false));
            File.Delete(_image);

            var result = _session.TemplateCtrl.Deploy().Result;

            Assert.True(result.IsFaulted);
            var failed = result.Actions.Where(a => a.IsBad).ToArray();
            Assert.Equal(new[] { "ProxmoxUploadFileAction", "ProxmoxUploadFileAction" }, failed.Select(a => a.Name));
            Assert.All(failed, a => Assert.False(string.IsNullOrEmpty(a.Details.Text)));
            Assert.All(result.Actions.Where(a => !a.IsBad), a => Assert.Equal(OperationActionStatus.NotRun, a.Status));
        }

        [Fact]
        public void Abort_stops_a_running_deploy()
        {
            _session.Configuration.SkipNslookupValidation = true;
            Assert.Equal(new[] { "" }, BuildWorkflow(false));
            _session.EngineController.ActionStarting += action =>
            {
                if (action.Data.Name == "CreateProxmoxVirtualMachine")
                    _session.EngineController.Engine.AbortActionThreads();
            };

            var result = _session.TemplateCtrl.Deploy().Result;

            Assert.True(result.IsFaulted);
            Assert.Contains(result.Actions, a => a.IsBad && a.Details.Text == "Aborted.");
            Assert.DoesNotContain(result.Actions, a => a.Name == "ProxmoxStartVirtualMachine" && a.Status != OperationActionStatus.NotRun);
        }
    }
}
