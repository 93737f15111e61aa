using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Engine.Model;

namespace EvveVex.SmartDeployment.Templates.ProxmoxGuestOS
{
    public partial class ProxmoxGuestOsDeploymentTemplate
    {
        #region BuildWorkflow

        private const string BuildMeta =
            "\tBuild|Title=Build the deployment workflow\n" +
            "\t\tLoadXmlTemplate|Title=Load the XML template of the deployment|NoRetry=True|Installation\n" +
            "\t\tProxmoxLogin|Title=Log in to the Proxmox cluster|Validation\n" +
            "\t\tProxmoxNodes|Title=Check the chosen nodes|Validation\n" +
            "\t\tproxmoxCPUandRAMprerequisite|Title=Check the CPUs and memory of the nodes|Validation\n" +
            "\t\tProxmoxStoragesPrerequisite|Title=Check the free space of the VM and ISO storages|Validation\n" +
            "\t\tProxmoxQueryValidAvailableStorage|Title=Check the pool disks|Validation\n" +
            "\t\tValidateDependentPackages|Title=Check the packages of the nodes|Validation\n" +
            "\t\tValidateConfiguration|Title=Validate the configuration|Validation\n" +
            "\t\tNslookupVmNames|Title=Look up the VM names in DNS|Validation\n" +
            "\t\tBuildConfiguration|Title=Build the deployment workflow|NoRetry=True|Installation\n";

        private const string BuildMap = "@BuildWorkflow\nBuild^(LoadXmlTemplate,ProxmoxLogin,ProxmoxNodes,proxmoxCPUandRAMprerequisite,ProxmoxStoragesPrerequisite," +
                                        "ProxmoxQueryValidAvailableStorage,ValidateDependentPackages,ValidateConfiguration,NslookupVmNames,BuildConfiguration)\n";

        private const long MegaByte = 1024 * 1024;

        private string _loadedXmlPath;

        private void SetBuildMethods()
        {
            SetMethod("Build^LoadXmlTemplate", LoadXmlTemplateOnce);
            SetMethod("Build^ProxmoxLogin", Login);
            SetMethod("Build^ProxmoxNodes", CheckNodes);
            SetMethod("Build^proxmoxCPUandRAMprerequisite", parent => ForEachHost(parent, host =>
            {
                var resources = new proxmoxCPUandRAMprerequisite { ComputerName = host.Id }.Execute();
                if (resources.ActualCpuCount < Configuration.CpuCount)
                    return $"Node {host.Name} has {resources.ActualCpuCount} CPUs free; the VM needs {Configuration.CpuCount}.";
                if (resources.ActualUsableRamSize < (decimal)Configuration.RamSizeMb * MegaByte)
                    return $"Node {host.Name} has {resources.ActualUsableRamSize / MegaByte:0} MB of memory free; the VM needs {Configuration.RamSizeMb} MB.";
                return null;
            }));
            SetMethod("Build^ProxmoxStoragesPrerequisite", parent => ForEachHost(parent, host =>
            {
                var vm = new ProxmoxStoragesPrerequisite { ComputerName = host.Id, Disk = host.VMStorage, StorageType = "images" }.Execute();
                if ((ulong)Math.Max(0, vm.ActualFreeSpace) < Configuration.DiskMaxSizeBytes)
                    return $"Node {host.Name}: the storage {host.VMStorage} has {vm.ActualFreeSpace} bytes free; the VM's disk needs {Configuration.DiskMaxSizeBytes}.";
                var iso = new ProxmoxStoragesPrerequisite { ComputerName = host.Id, Disk = host.ISOStorage, StorageType = "iso" }.Execute();
                var images = new[] { Configuration.SysprepIsoPath }.Where(File.Exists).Sum(f => new FileInfo(f).Length);
                if (iso.ActualFreeSpace < images)
                    return $"Node {host.Name}: the storage {host.ISOStorage} has {iso.ActualFreeSpace} bytes free; the images need {images}.";
                return null;
            }));
            SetMethod("Build^ProxmoxQueryValidAvailableStorage", parent => ForEachHost(parent, host =>
            {
                var devices = PoolDevices(host).Select(d => d.Name).ToArray();
                if (devices.Length == 0)
                    return null;
                var valid = new ProxmoxQueryValidAvailableStorage { ComputerName = host.Id, StorageDeviceNames = devices }.Execute().ValidStorageDeviceNames ?? new string[0];
                var invalid = devices.Except(valid).ToArray();
                return invalid.Length == 0 ? null : $"Node {host.Name}: the disks {string.Join(", ", invalid)} can't be used for the pool.";
            }));
            SetMethod("Build^ValidateDependentPackages", parent => ForEachHost(parent, host =>
            {
                new ValidateDependentPackages { ComputerName = NodeAddress(host), UserName = NodeUserName, Password = Configuration.ClusterConnection?.Credential?.Password }.Execute();
                return null;
            }));
            SetMethod("Build^ValidateConfiguration", ValidateConfiguration);
            SetMethod("Build^NslookupVmNames", LookUpVmNames);
            SetMethod("Build^BuildConfiguration", BuildConfiguration);
        }

        /// <summary>
        /// Loads the XML template of the configuration when it names one not loaded yet (the deploy verb, which never
        /// runs LoadXmlConfiguration).
        /// </summary>
        private OperationActionResult LoadXmlTemplateOnce(OperationAction parent)
        {
            var path = Configuration.XmlConfigurationPath;
            if (string.IsNullOrEmpty(path) || path == _loadedXmlPath)
                return OperationActionResult.Passed;
            var result = ReadXmlTemplate(parent);
            return result == OperationActionResult.Passed ? ApplyXmlTemplate(parent) : result;
        }

        /// <summary>
        /// Runs a check on every chosen node; the action fails with the problems found.
        /// </summary>
        private OperationActionResult ForEachHost(OperationAction parent, Func<ProxmoxHostConfiguration, string> check)
        {
            var problems = new List<string>();
            foreach (var host in Configuration.Hypervisors)
            {
                try
                {
                    var problem = check(host);
                    if (problem != null)
                        problems.Add(problem);
                }
                catch (Exception ex)
                {
                    DeploymentLog.Write(ex);
                    problems.Add($"Node {host.Name}: {ex.GetBaseException().Message}");
                }
            }
            if (problems.Count == 0)
                return OperationActionResult.Passed;
            parent.Details = string.Join(" ", problems);
            return OperationActionResult.Failed;
        }

        private OperationActionResult CheckNodes(OperationAction parent)
        {
            var online = new QueryProxmoxClusterNodes { ComputerName = Configuration.ClusterConnection.Host }.Execute().Nodes
                .Where(n => n.Status == ProxmoxNodeStatus.online).Select(n => n.Name).ToList();
            return ForEachHost(parent, host => online.Contains(host.Id) ? null : $"Node {host.Name} is not an online node of the cluster.");
        }

        /// <summary>
        /// Gets the account on the nodes' shell: the cluster account without its realm.
        /// </summary>
        private string NodeUserName => Configuration.ClusterConnection?.Credential?.UserName?.Split('@')[0];

        private static string NodeAddress(ProxmoxHostConfiguration host)
        {
            return string.IsNullOrEmpty(host.ManagementAddress) ? host.Id : host.ManagementAddress;
        }

        private IEnumerable<PoolStorageDeviceItem> PoolDevices(ProxmoxHostConfiguration host)
        {
            if (!Configuration.AutoCreatePool)
                return new PoolStorageDeviceItem[0];
            var pool = Configuration.PoolSettings?.FirstOrDefault(p => Same(p.HostName, host.Id));
            if (pool != null)
                return pool.StorageDevices.Where(d => d.IsSelected);
            return Configuration.AvailableDisks.Where(d => Same(d.HypervisorId, host.Id))
                .Select(d => new PoolStorageDeviceItem { Name = d.Name, Id = d.Id_Link, Tier = 1, MaxTier = 1, IsSelected = true });
        }

        private OperationActionResult ValidateConfiguration(OperationAction parent)
        {
            var errors = Configuration.Validate().Select(r => r.Message).ToArray();
            if (errors.Length == 0)
                return OperationActionResult.Passed;
            parent.Details = string.Join(" ", errors);
            return OperationActionResult.Failed;
        }

        /// <summary>
        /// Checks that every VM name resolves in DNS, unless the user chose to skip this.
        /// </summary>
        private OperationActionResult LookUpVmNames(OperationAction parent)
        {
            if (Configuration.SkipNslookupValidation)
            {
                parent.Details = "Skipped.";
                return OperationActionResult.Passed;
            }
            var unresolved = Configuration.Hypervisors.Select(h => h.ComputerName)
                .Where(name => new DnsInstallAction { HostName = name }.Execute().State != Common.Entity.ResultState.Passed).ToArray();
            if (unresolved.Length == 0)
                return OperationActionResult.Passed;
            parent.Details = $"The VM names {string.Join(", ", unresolved)} are not found in DNS";
            return OperationActionResult.Failed;
        }

        #endregion
    }
}
