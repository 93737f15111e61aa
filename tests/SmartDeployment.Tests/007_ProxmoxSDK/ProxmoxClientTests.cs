using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ProxmoxVE;
using Xunit;

// The calls block on .Result, as the Proxmox actions do.
#pragma warning disable xUnit1031

namespace SmartDeployment.Tests.ProxmoxSDK
{
    /// <summary>
    /// The Proxmox client's jobs against the Proxmox VE API stand-in, as the Proxmox actions call them.
    /// </summary>
    [Collection(ProxmoxServerCollection.Name)]
    public class ProxmoxClientTests
    {
        private const string Node = ProxmoxServerFixture.Node;

        private static ProxmoxClient LoggedIn(string host = "127.0.0.1")
        {
            var client = new ProxmoxClient(host, 8006);
            Assert.True(client.HttpClient.AuthenticateAsync(ProxmoxServerFixture.User, ProxmoxServerFixture.Password).Result);
            return client;
        }

        private static string Upid(ApiResponse response)
        {
            Assert.True(response.IsSuccess, response.ReasonPhrase);
            return response.ResponseContent.data.FirstOrDefault()?.GetString("Value");
        }

        // Polls the task as ProxmoxQueryTaskStatus does, until it is stopped; returns its exit status.
        private static string FollowTask(ProxmoxClient client, string upid)
        {
            for (int i = 0; i < 50; i++)
            {
                var status = client.Nodes.GetTaskStatus(Node, upid).Result;
                Assert.True(status.IsSuccess, status.ReasonPhrase);
                var data = status.ResponseContent.data.First();
                if (data.GetString("status") == "stopped")
                    return data.GetString("exitstatus");
                Thread.Sleep(200);
            }
            throw new TimeoutException(upid);
        }

        [Fact]
        public void Login_with_ticket_and_wrong_password_refused()
        {
            var client = LoggedIn("localhost");
            Assert.False(string.IsNullOrEmpty(client.HttpClient.CsrfToken));
            Assert.True(client.Nodes.ListNodes().Result.IsSuccess);

            Assert.False(new ProxmoxClient("127.0.0.1", 8006).HttpClient.AuthenticateAsync("root@pam", "wrong").Result);
        }

        [Fact]
        public void Lists_nodes_and_node_status()
        {
            var client = LoggedIn();

            var nodes = client.Nodes.ListNodes().Result.ResponseContent.data;
            var status = client.Nodes.GetNodeStatus(Node).Result.ResponseContent.data.Single();

            Assert.Equal(new[] { "localhost:online", "pve2:offline" }, nodes.Select(n => n.GetString("node") + ":" + n.GetString("status")));
            Assert.Equal("8", status.GetDictionary("cpuinfo").GetString("cpus"));
            Assert.Equal("34359738368", status.GetDictionary("memory").GetString("total"));
            Assert.False(client.Nodes.GetNodeStatus("nosuchnode").Result.IsSuccess);
        }

        [Fact]
        public void Lists_storages_networks_and_disks()
        {
            var client = LoggedIn();

            var storages = client.Storage.ListStorages(Node).Result.ResponseContent.data;
            var isoStorages = client.Storage.ListStorages(Node, "iso").Result.ResponseContent.data;
            var networks = client.Network.ListNetworks(Node).Result.ResponseContent.data;
            var disks = client.Nodes.ListDisks(Node).Result.ResponseContent.data;

            Assert.Equal(new[] { "local", "local-lvm" }, storages.Select(s => s.GetString("storage")));
            Assert.Contains("images", storages[1].GetString("content"));
            Assert.True(storages[1].GetBoolean("active"));
            Assert.True(long.Parse(storages[1].GetString("avail")) > 0);
            Assert.Equal("local", isoStorages.Single().GetString("storage"));

            var bridge = networks.Single(n => n.GetString("iface") == "vmbr0");
            Assert.Equal("bridge", bridge.GetString("type"));
            Assert.Equal("255.255.255.0", bridge.GetString("netmask"));
            Assert.True(bridge.GetBoolean("active"));
            Assert.Equal(2, networks.Count(n => n.GetString("type") == "eth"));

            var unused = disks.Single(d => !d.HasProperty("used"));
            Assert.Equal("/dev/sdb", unused.GetString("devpath"));
            Assert.Equal(1000204886016, long.Parse(unused.GetString("size")));
            Assert.False(unused.GetBoolean("gpt"));
        }

        [Fact]
        public void Creates_a_vm_then_reads_and_updates_its_config()
        {
            var client = LoggedIn();
            var iso = new Dictionary<int, string> { { 0, "file=local:iso/win2022.iso,media=cdrom" } };
            var disk = new Dictionary<int, string> { { 0, "local-lvm:64" } };

            string upid = Upid(client.Vms.CreateVm(Node, 201, "ssy-vm1", "1", "q35", null, 0, "ovmf", 4, "host", null, 1, "8192", true, "win11",
                "Virtual Machines", "file=local-lvm:1,format=raw,pre-enrolled-keys=1", "virtio-scsi-single", "order=1,down=300", false, iso, null, disk).Result);
            Assert.Equal("OK", FollowTask(client, upid));

            Assert.Contains(client.Vms.ListVms(Node).Result.ResponseContent.data, vm => vm.GetString("vmid") == "201" && vm.GetString("name") == "ssy-vm1");
            Assert.True(client.Vms.UpdateVmConfig(Node, "201", netN: new Dictionary<int, string> { { 0, "virtio,bridge=vmbr0" } }).Result.IsSuccess);
            Assert.True(client.Vms.UpdateVmConfig(Node, "201", ideN: new Dictionary<int, string> { { 0, "none,media=cdrom" } }).Result.IsSuccess);

            var config = client.Vms.GetVmConfig(Node, "201").Result.ResponseContent.data.Single();
            Assert.Equal("local-lvm:64", config.GetString("sata0"));
            Assert.Equal("none,media=cdrom", config.GetString("ide0"));
            Assert.Equal("1", config.GetString("onboot"));
            Assert.Equal("0", config.GetString("protection"));
            Assert.False(config.HasProperty("arch"));
            Assert.EndsWith(",bridge=vmbr0", config.GetString("net0"));
        }

        [Fact]
        public void Starts_a_vm_and_follows_its_task_to_the_end()
        {
            var client = LoggedIn();
            FollowTask(client, Upid(client.Vms.CreateVm(Node, 202, "ssy-vm2", memory: "4096").Result));

            string upid = Upid(client.Vms.StartVm(Node, "202").Result);

            Assert.StartsWith("UPID:localhost:", upid);
            Assert.Equal("OK", FollowTask(client, upid));
            Assert.Contains(client.Nodes.GetTaskLog(Node, upid).Result.ResponseContent.data, line => line.GetString("t") == "TASK OK");
            Assert.Equal("running", client.Vms.ListVms(Node).Result.ResponseContent.data.Single(vm => vm.GetString("vmid") == "202").GetString("status"));
            Assert.Contains("already running", client.Vms.StartVm(Node, "202").Result.ReasonPhrase);
            Assert.Equal("OK", FollowTask(client, Upid(client.Vms.StopVm(Node, "202").Result)));
        }

        [Fact]
        public void Uploads_a_file_finds_it_in_the_storage_content_and_deletes_it()
        {
            var client = LoggedIn();
            string path = Path.Combine(Path.GetTempPath(), $"autounattend-{Guid.NewGuid():N}.iso");
            File.WriteAllBytes(path, new byte[3 * 1024 * 1024 + 17]);
            try
            {
                string upid = Upid(client.Storage.UploadToStorage(Node, "local", "iso", path, CancellationToken.None).Result);
                Assert.Equal("OK", FollowTask(client, upid));

                var item = client.Storage.ListStorageContent(Node, "local").Result.ResponseContent.data
                    .Single(c => c.GetString("volid").EndsWith("/" + Path.GetFileName(path)));
                Assert.Equal("local:iso/" + Path.GetFileName(path), item.GetString("volid"));
                Assert.Equal((3 * 1024 * 1024 + 17).ToString(), item.GetString("size"));

                Assert.True(client.Storage.DeleteStorageContent(Node, "local", item.GetString("volid")).Result.IsSuccess);
                Assert.DoesNotContain(client.Storage.ListStorageContent(Node, "local").Result.ResponseContent.data,
                    c => c.GetString("volid") == item.GetString("volid"));
                Assert.False(client.Storage.UploadToStorage(Node, "local-lvm", "iso", path).Result.IsSuccess);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Scans_an_iscsi_portal()
        {
            var client = LoggedIn();

            var targets = client.Nodes.ScanISCSI(Node, "127.0.0.1").Result.ResponseContent.data;

            Assert.Equal("iqn.2000-08.com.example:target1", targets.Single().GetString("target"));
            Assert.Empty(client.Nodes.ScanISCSI(Node, "127.0.0.2").Result.ResponseContent.data);
        }
    }
}
