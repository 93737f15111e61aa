using System;
using System.IO;
using System.Linq;
using EvveVex.Integrations.Common.Core;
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
    /// stand-in and the node shell stand-in (both nodes' shells are this machine's). The storage server inside the VMs
    /// needs Windows in the VM and is not part of this deployment yet.
    /// </summary>
    [Collection(ProxmoxServerCollection.Name)]
    public class ProxmoxDeployTests : IDisposable
    {
        private readonly ProxmoxServerFixture _server;
        private readonly TemplateSession _session;
        private readonly string _image = Path.Combine(Path.GetTempPath(), "sd-win-" + Guid.NewGuid().ToString("N") + ".iso");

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
            config.CustomPorts = config.Hypervisors.Select((h, i) => new CustomPortConfiguration
            {
                HypervisorId = h.Id, NetworkName = "Management", UseExpertMode = true, IpAddress = System.Net.IPAddress.Parse("127.0.1." + (i + 1))
            }).ToArray();
        }

        public void Dispose()
        {
            _session.Dispose();
            File.Delete(_image);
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
        public void Build_workflow_fails_only_at_the_nslookup_of_unknown_vm_names_and_passes_when_skipped()
        {
            Assert.Equal(new[] { "NslookupVmNames" }, BuildWorkflow(false));
            Assert.Equal(new[] { "NslookupVmNames", "" }, BuildWorkflow(true));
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

            Assert.False(result.IsFaulted, string.Join(" ", result.Actions.Select(a => a.Details?.Text)));
            Assert.Equal(100, progress.Last());
            var tasks = _session.TemplateProgress.ParallelTasks;
            Assert.Equal(new[] { "SSY-PVE1:100", "SSY-PVE2:100" }, tasks.Select(t => $"{t.Name}:{t.Progress}").OrderBy(t => t));
            Assert.All(tasks, t => Assert.Equal("ProxmoxStartVirtualMachine", t.LastRunningOrFirstFailedAction.Name));

            var client = ProxmoxClusterClient.GetClient();
            foreach (var node in new[] { "pve1", "pve2" })
            {
                var vm = new EvveVex.SmartDeployment.Actions.ProxmoxGuestOs.QueryProxmoxSettings { ComputerName = node }.Execute().VirtualMachines.Single();
                Assert.Equal("SSY-" + node.ToUpperInvariant(), vm.Name);
                var config = client.Vms.GetVmConfig(node, vm.VmId.ToString()).Result.ResponseContent.data.Single();
                Assert.Equal(("2", "4096", "virtio-scsi-single"), (config.GetString("cores"), config.GetString("memory"), config.GetString("scsihw")));
                Assert.StartsWith("virtio=", config.GetString("net0"));
                Assert.Contains("bridge=vmbr0", config.GetString("net0"));
                Assert.Equal($"file=local:iso/autounattend-ssy-{node}.iso,media=cdrom", config.GetString("ide1"));
                var volumes = client.Storage.ListStorageContent(node, "local").Result.ResponseContent.data.Select(c => c.GetString("volid")).ToArray();
                Assert.Contains("local:iso/" + Path.GetFileName(_image), volumes);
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
