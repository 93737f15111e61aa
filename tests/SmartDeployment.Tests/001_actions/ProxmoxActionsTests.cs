using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Xml.Linq;
using DiscUtils.Iso9660;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using SmartDeployment.Tests.ProxmoxSDK;
using Xunit;

namespace SmartDeployment.Tests.ProxmoxActions
{
    /// <summary>
    /// The Proxmox jobs of the deployment, run as the engine runs them (properties, then Execute) against the
    /// Proxmox VE API stand-in. Each test logs in first with QueryProxmoxCluster, as every deployment does.
    /// </summary>
    [Collection(ProxmoxServerCollection.Name)]
    public class ProxmoxActionsTests
    {
        private const string Node = ProxmoxServerFixture.Node;

        internal static void Login()
        {
            var login = new QueryProxmoxCluster
            {
                ComputerName = "127.0.0.1",
                Credential = new NetworkCredential(ProxmoxServerFixture.User, ProxmoxServerFixture.Password)
            }.Execute();
            Assert.Equal(ResultState.Passed, login.State);
        }

        private static ProxmoxQueryTaskStatusResult Follow(string upid)
        {
            Assert.StartsWith("UPID:", upid);
            return new ProxmoxQueryTaskStatus { ComputerName = Node, TaskId = upid, IntervalInSeconds = 1 }.Execute();
        }

        private static Dictionary<string, object> VmConfig(string vmid)
        {
            var config = ProxmoxClusterClient.GetClient().Vms.GetVmConfig(Node, vmid).Result.ResponseContent.data.Single();
            return config.Keys.ToDictionary(k => k, k => config[k]);
        }

        private static string[] IsoVolumes()
        {
            return ProxmoxClusterClient.GetClient().Storage.ListStorageContent(Node, "local").Result.ResponseContent.data
                .Select(c => c.GetString("volid")).ToArray();
        }

        [Fact]
        public void Queries_the_cluster_its_nodes_and_settings()
        {
            Login();

            var nodes = new QueryProxmoxClusterNodes { ComputerName = "127.0.0.1" }.Execute();
            var settings = new QueryProxmoxSettings { ComputerName = Node }.Execute();
            var valid = new ProxmoxQueryValidAvailableStorage { ComputerName = Node, StorageDeviceNames = new[] { "/dev/sda", "/dev/sdb", "/dev/sdz" } }.Execute();

            Assert.Equal(new[] { "localhost:online", "pve2:offline" }, nodes.Nodes.Select(n => n.Name + ":" + n.Status.ToString()));
            Assert.Equal(new[] { "eno1", "eno2" }, settings.Adapters.Select(a => a.Name));
            var bridge = settings.Bridges.Single(b => b.Name == "vmbr0");
            Assert.Equal(("eno1", "192.0.2.10", "255.255.255.0", "192.0.2.1"), (bridge.BridgePorts, bridge.Address, bridge.Netmask, bridge.Gateway));
            Assert.Equal("local-lvm", settings.VmDiskStorages.Single().Name);
            Assert.Equal("local", settings.IsoDiskStorages.Single().Name);
            Assert.True(settings.IsoDiskStorages.Single().Available > 0);
            var disk = settings.AvailableDisks.Single();
            Assert.Equal(("/dev/sdb", 1000204886016L, false, "/dev/disk/by-id/ata-DATA1"), (disk.DevPath, disk.Size, disk.GptPartitioned, disk.Id_Link));
            Assert.Equal(new[] { "/dev/sdb" }, valid.ValidStorageDeviceNames);
        }

        [Fact]
        public void A_wrong_password_fails_the_login_and_drops_the_client()
        {
            Login();
            var client = ProxmoxClusterClient.GetClient();

            Assert.ThrowsAny<Exception>(() => new QueryProxmoxCluster
            {
                ComputerName = "127.0.0.1",
                Credential = new NetworkCredential(ProxmoxServerFixture.User, "wrong")
            }.Execute());

            // The next actions find no logged-in client until the next login.
            Assert.NotSame(client, ProxmoxClusterClient.GetClient());
            Assert.ThrowsAny<Exception>(() => new QueryProxmoxClusterNodes { ComputerName = "127.0.0.1" }.Execute());
        }

        [Fact]
        public void Prerequisites_report_free_cpus_memory_and_storage_space()
        {
            Login();

            var cpuRam = new proxmoxCPUandRAMprerequisite { ComputerName = Node }.Execute();
            var storage = new ProxmoxStoragesPrerequisite { ComputerName = Node, Disk = "local-lvm", StorageType = "images" }.Execute();

            // The node's 8 logical cpus (1 socket x 4 cores, 2 threads each).
            Assert.Equal(8, cpuRam.ActualCpuCount);
            Assert.Equal(34359738368m, cpuRam.ActualRamSize);
            Assert.True(cpuRam.ActualUsableRamSize > 0 && cpuRam.ActualUsableRamSize <= 30000000000m);
            Assert.Equal("local-lvm", storage.ActualDisk);
            Assert.True(storage.ActualFreeSpace > 0);
            var error = Assert.ThrowsAny<Exception>(() => new proxmoxCPUandRAMprerequisite { ComputerName = "nosuchnode" }.Execute());
            Assert.StartsWith("Failed to find the target PhysicalDisk Id", error.Message);
            // A storage that holds no VM images is not found among the "images" storages.
            Assert.ThrowsAny<Exception>(() => new ProxmoxStoragesPrerequisite { ComputerName = Node, Disk = "local", StorageType = "images" }.Execute());
        }

        [Fact]
        public void Creates_a_bridge_configures_its_address_and_reloads_the_network()
        {
            Login();

            var created = new CreateProxmoxNetwork { ComputerName = Node, Iface = "vmbr31", Type = "bridge", AutoStart = true, BridgePorts = "eno2" }.Execute();
            var configured = new ProxmoxConfigureHostNetworkBridge { ComputerName = Node, NetworkBridge = "vmbr31", IpAddress = IPAddress.Parse("198.51.100.31"), Cidr = 24, Comments = "iSCSI 1" }.Execute();
            var reload = new ProxmoxReloadNetworkConfiguration { ComputerName = Node }.Execute();
            var task = Follow(reload.UPId);
            var bridge = new QueryProxmoxSettings { ComputerName = Node }.Execute().Bridges.Single(b => b.Name == "vmbr31");

            Assert.Equal((ResultState.Passed, ResultState.Passed), (created.State, configured.State));
            Assert.Equal((ResultState.Passed, "OK"), (task.State, task.ExitStatus));
            Assert.Equal((true, "eno2", "198.51.100.31", "255.255.255.0"), (bridge.Active, bridge.BridgePorts, bridge.Address, bridge.Netmask));
            var again = Assert.ThrowsAny<Exception>(() => new CreateProxmoxNetwork { ComputerName = Node, Iface = "vmbr31", Type = "bridge", BridgePorts = "eno2" }.Execute());
            Assert.StartsWith("Proxmox create network - vmbr31", again.Message);
            Assert.Throws<ActionParameterException>(() => new CreateProxmoxNetwork { ComputerName = Node, Iface = "vmbr32", Type = "bridge" }.Execute());
        }

        [Fact]
        public void Builds_the_autounattend_iso_and_uploads_it_skipping_or_replacing_a_copy()
        {
            Login();
            string folder = Path.Combine(Path.GetTempPath(), "sd-iso-" + Guid.NewGuid().ToString("N"));
            string iso = Path.Combine(folder, "autounattend-ssy1-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".iso");
            var password = new SecureString();
            foreach (char c in "Adm1n!pw")
                password.AppendChar(c);
            try
            {
                var built = new CreateAutounattendIso
                {
                    Path = iso, ImageName = "Windows Server 2022 SERVERDATACENTER", VirtualMachineName = "SSY1", AdministratorPassword = password,
                    InterfaceId = "BC-24-11-00-00-01", IscsiInterfaces = new[] { "BC-24-11-00-00-02" }, IpAddress = IPAddress.Parse("192.0.2.50"), Cidr = 24,
                    DefaultGateway = IPAddress.Parse("192.0.2.1"), DnsServers = new[] { IPAddress.Parse("192.0.2.53") }, LanguagePackTag = "de-DE", LicenseKey = ""
                }.Execute();

                XDocument xml;
                using (var stream = File.OpenRead(iso))
                {
                    var cd = new CDReader(stream, true);
                    Assert.Equal("Autounattend", cd.VolumeLabel);
                    using (var file = cd.OpenFile("Autounattend.xml", FileMode.Open))
                        xml = XDocument.Load(file);
                }
                XNamespace ns = "urn:schemas-microsoft-com:unattend";
                string Value(string name) => xml.Descendants(ns + name).Single().Value;

                Assert.Equal(ResultState.Passed, built.State);
                Assert.Equal("SSY1", Value("ComputerName"));
                Assert.Equal("Windows Server 2022 SERVERDATACENTER", xml.Descendants(ns + "MetaData").Single().Element(ns + "Value").Value);
                Assert.Equal("Adm1n!pwAdministratorPassword", Encoding.Unicode.GetString(Convert.FromBase64String(xml.Descendants(ns + "AdministratorPassword").Single().Element(ns + "Value").Value)));
                Assert.Equal("192.0.2.50/24", xml.Descendants(ns + "UnicastIpAddresses").Single().Element(ns + "IpAddress").Value);
                Assert.Equal(("false", "192.0.2.1"), (xml.Descendants(ns + "Ipv4Settings").Single().Element(ns + "DhcpEnabled").Value, Value("NextHopAddress")));
                Assert.Equal("192.0.2.53", xml.Descendants(ns + "DNSServerSearchOrder").Single().Element(ns + "IpAddress").Value);
                Assert.Equal(new[] { "BC-24-11-00-00-01", "BC-24-11-00-00-01", "BC-24-11-00-00-02" }, xml.Descendants(ns + "Interface").Select(i => i.Element(ns + "Identifier").Value));
                Assert.All(xml.Descendants(ns + "UserLocale"), l => Assert.Equal("de-DE", l.Value));
                Assert.All(xml.Descendants(ns + "InputLocale"), l => Assert.Equal("de-DE;en-US", l.Value));

                var upload = new ProxmoxUploadFileAction { ComputerName = Node, SourcePath = iso, DestinationStorage = "local", Content = "iso" };
                var first = upload.Execute();
                Assert.Equal("OK", Follow(first.UPId).ExitStatus);
                upload.SkipIfExists = true;
                var skipped = upload.Execute();
                upload.SkipIfExists = false;
                var replaced = upload.Execute();

                Assert.Equal((ResultState.Passed, false), (first.State, first.IsSkipped));
                Assert.Equal((ResultState.Passed, true, null), (skipped.State, skipped.IsSkipped, skipped.UPId));
                Assert.Equal((ResultState.Passed, false), (replaced.State, replaced.IsSkipped));
                Assert.NotEqual(first.UPId, replaced.UPId);
                Assert.Single(IsoVolumes(), v => v == "local:iso/" + Path.GetFileName(iso));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void Deletes_storage_content_by_its_content_type()
        {
            Login();
            string file = Path.Combine(Path.GetTempPath(), "sd-delete-" + Guid.NewGuid().ToString("N") + ".iso");
            File.WriteAllBytes(file, new byte[4096]);
            try
            {
                Follow(new ProxmoxUploadFileAction { ComputerName = Node, SourcePath = file, DestinationStorage = "local", Content = "iso" }.Execute().UPId);
                string volid = "local:iso/" + Path.GetFileName(file);

                // A content type without a volume form deletes nothing.
                var ignored = new ProxmoxDeleteStorageContentAction { ComputerName = Node, FileName = Path.GetFileName(file), DestinationStorage = "local", Content = "vm" }.Execute();
                Assert.Contains(volid, IsoVolumes());
                var deleted = new ProxmoxDeleteStorageContentAction { ComputerName = Node, FileName = Path.GetFileName(file), DestinationStorage = "local", Content = "ISO" }.Execute();

                Assert.Equal((ResultState.Passed, ResultState.Passed), (ignored.State, deleted.State));
                Assert.DoesNotContain(volid, IsoVolumes());
                var again = Assert.ThrowsAny<Exception>(() => new ProxmoxDeleteStorageContentAction { ComputerName = Node, FileName = Path.GetFileName(file), DestinationStorage = "local", Content = "iso" }.Execute());
                Assert.StartsWith("Delete storage content " + volid, again.Message);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Creates_a_vm_equips_starts_reads_its_macs_unmounts_the_isos_and_stops_it()
        {
            Login();
            const string vmid = "301";

            var created = new CreateProxmoxVirtualMachine
            {
                ComputerName = Node, VirtualMachineId = vmid, DisplayName = "ssy-node1", CpuCount = 4, CpuProcessor = "host", RamSizeMb = 8192, DiskSizeGB = 64,
                TargetVMStorageDeviceName = "local-lvm", IsoFileName = "win2022.iso", TargetISOStorageDeviceName = "local", VirtualMachineAgent = "1",
                ScsiHardware = "virtio-scsi-single", ShutDownOrder = 1, ShutDownTimeOut = 300, VmHardwareModel = "q35", VmBIOS = "ovmf", VmSockets = 1,
                OnBoot = true, OStype = "win11"
            }.Execute();
            Assert.Equal("OK", Follow(created.UPId).ExitStatus);
            var config = VmConfig(vmid);
            Assert.Equal(("ssy-node1", "8192", "local-lvm:64", "file=local:iso/win2022.iso,media=cdrom"), ((string)config["name"], (string)config["memory"], (string)config["sata0"], (string)config["ide0"]));
            Assert.Equal(("Virtual Machines Moref 2.200", "order=1,down=300", "file=local-lvm:1,format=raw,pre-enrolled-keys=1"), ((string)config["tags"], (string)config["startup"], (string)config["efidisk0"]));

            var storage = new ProxmoxAssignStorage { ComputerName = Node, VirtualMachineId = vmid, ScsiHardware = "virtio-scsi-single", StorageDeviceIds = new Dictionary<string, string> { { "/dev/disk/by-id/ata-DATA1", "SSYDATA1" } } }.Execute();
            var iso = new ProxmoxAttachVMIsoDevice { ComputerName = Node, VirtualMachineId = vmid, StorageDevice = "local", IsoName = "virtio-win.iso", Index = 1 }.Execute();
            var networks = new ProxmoxAttachVmNetworks { ComputerName = Node, VirtualMachineId = vmid, NetworkMapping = new Dictionary<int, string> { { 0, "virtio,bridge=vmbr0" }, { 1, "e1000,bridge=vmbr0" } } }.Execute();
            config = VmConfig(vmid);
            Assert.Equal((ResultState.Passed, ResultState.Passed, ResultState.Passed), (storage.State, iso.State, networks.State));
            Assert.Equal(("/dev/disk/by-id/ata-DATA1,serial=SSYDATA1", "file=local:iso/virtio-win.iso,media=cdrom"), ((string)config["scsi0"], (string)config["ide1"]));
            var unknownIso = Assert.ThrowsAny<Exception>(() => new ProxmoxAttachVMIsoDevice { ComputerName = Node, VirtualMachineId = vmid, StorageDevice = "local", IsoName = "never-uploaded.iso", Index = 2 }.Execute());
            Assert.Equal("Mount ISO never-uploaded.iso on VM Id 301: volume 'local:iso/never-uploaded.iso' does not exist", unknownIso.Message);

            var start = new ProxmoxStartVirtualMachine { ComputerName = Node, VirtualMachineId = vmid }.Execute();
            var started = Follow(start.UPId);
            Assert.Equal((ResultState.Passed, "OK"), (started.State, started.ExitStatus));
            var macs = new ProxmoxQueryMacAddress { ComputerName = Node, VirtualMachineId = vmid }.Execute().MacAddressDict;
            Assert.Equal(new[] { "net0", "net1" }, macs.Keys.OrderBy(k => k));
            Assert.All(macs.Values, mac => Assert.Matches("^BC-24-11(-[0-9A-F]{2}){3}$", mac));

            new ProxmoxUnmountIsoImages { ComputerName = Node, VirtualMachineId = vmid }.Execute();
            config = VmConfig(vmid);
            Assert.Equal(("none,media=cdrom", "none,media=cdrom"), ((string)config["ide0"], (string)config["ide1"]));

            var stop = new ProxmoxStopVirtualMachine { ComputerName = Node, VirtualMachineId = vmid }.Execute();
            Assert.Equal("OK", Follow(stop.UPId).ExitStatus);
            Assert.Throws<ActionParameterException>(() => new ProxmoxStartVirtualMachine { ComputerName = Node }.Execute());
            var missing = Assert.ThrowsAny<Exception>(() => new ProxmoxStartVirtualMachine { ComputerName = Node, VirtualMachineId = "399" }.Execute());
            Assert.StartsWith("Start VM 399:", missing.Message);
        }

        [Fact]
        public void A_vm_whose_disk_the_node_cannot_hold_is_refused_and_not_created()
        {
            Login();

            var refused = Assert.ThrowsAny<Exception>(() => new CreateProxmoxVirtualMachine
            {
                ComputerName = Node, VirtualMachineId = "303", DisplayName = "ssy-refused", CpuCount = 2, RamSizeMb = 4096, DiskSizeGB = 64,
                TargetVMStorageDeviceName = "local", IsoFileName = "win2022.iso", TargetISOStorageDeviceName = "local"
            }.Execute());

            Assert.Equal("Create virtual machine - ssy-refused : storage 'local' does not support vm images", refused.Message);
            Assert.False(ProxmoxClusterClient.GetClient().Vms.GetVmConfig(Node, "303").Result.IsSuccess);
        }

        [Fact]
        public void Starting_a_vm_that_needs_more_memory_than_the_node_has_free_ends_in_error()
        {
            Login();
            const string vmid = "302";
            Follow(new CreateProxmoxVirtualMachine
            {
                ComputerName = Node, VirtualMachineId = vmid, DisplayName = "ssy-large", CpuCount = 2, RamSizeMb = 65536, DiskSizeGB = 64,
                TargetVMStorageDeviceName = "local-lvm", IsoFileName = "win2022.iso", TargetISOStorageDeviceName = "local"
            }.Execute().UPId);

            var start = new ProxmoxStartVirtualMachine { ComputerName = Node, VirtualMachineId = vmid }.Execute();
            var task = Follow(start.UPId);

            Assert.Equal(ResultState.Passed, start.State);
            Assert.Equal((ResultState.Failed, "start failed: QEMU exited with code 1"), (task.State, task.ExitStatus));
        }

        [Fact]
        public void A_task_the_node_has_no_log_of_is_taken_as_done()
        {
            Login();

            var result = Follow("UPID:localhost:00000000:00000000:00000000:qmstart:399:root@pam:");

            Assert.Equal(ResultState.Passed, result.State);
            Assert.StartsWith("Log file not found", result.ExitStatus);
        }

        [Theory]
        [InlineData(true, "tier1")]
        [InlineData(false, "dummy")]
        public void Adds_the_storage_class_of_the_storage_server_to_the_node(bool autoCreatePool, string storageId)
        {
            Login();
            // The storage server answers on the address of its first VM; its pool has a virtual disk template.
            var server = ProxmoxStorageServerTests.StartStorageServer("127.0.0.1", withDisks: true);
            try
            {
                var proxy = ServiceProxy.Connect("127.0.0.1", ProxmoxStorageServerTests.Admin).StorageProxy;
                var host = proxy.GetServers().First();
                var disks = proxy.GetPhysicalDisks().Where(d => d.HostId == host.Id).Select(d => d.Id).ToArray();
                var pool = proxy.CreatePool(host.Id, 512, 262144, proxy.GetNextPoolAlias(host.Id), null, disks);
                proxy.CreateVirtualDiskTemplate(new VirtualDiskTemplateData { Alias = "tier1", FirstDiskPoolId = pool.Id });

                var result = new AddSSYStorageClass
                {
                    ComputerName = ProxmoxNodeShellTests.Host, NodeUsername = ProxmoxNodeShellTests.User, NodePassword = ProxmoxNodeShellTests.Password,
                    Credential = ProxmoxStorageServerTests.Admin, isAutoCreatePool = autoCreatePool, VMips = "127.0.0.1,127.0.0.9", VMUserName = "administrator",
                    VMPassword = "Secret1!", Nodes = Node, TargetPorts = new List<Dictionary<string, string>> { new Dictionary<string, string> { { "IpAddress", "127.0.0.1" }, { "Name", "Server iSCSI Port 1" } } }
                }.Execute();

                Assert.Equal(ResultState.Passed, result.State);
                string config = File.ReadAllText("/var/lib/pve-node-standin/storage.cfg");
                Assert.Contains($"ssy: {storageId}\n\tportal 127.0.0.1,127.0.0.9\n\tusername administrator\n\tvdtemplate {storageId}\n\tnodes {Node}\n\tdefault 1\n", config);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
