using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Engine.Model;
using EvveVex.SmartDeployment.Engine.Workflow;
using EvveVex.SmartDeployment.Templates.ProxmoxGuestOS.XmlTemplate;

namespace EvveVex.SmartDeployment.Templates.ProxmoxGuestOS
{
    /// <summary>
    /// The Proxmox guest OS deployment template: log in and query the cluster (QueryData), load an XML template
    /// (LoadXmlConfiguration), validate and build the deployment (BuildWorkflow) and deploy the storage server VMs
    /// (Deploy, one parallel branch per VM, then Finish on the cluster).
    /// </summary>
    public partial class ProxmoxGuestOsDeploymentTemplate : MetaConfigurationTemplate<ProxmoxGuestOsDeploymentConfiguration>
    {
        #region Meta

        /// <summary>
        /// Gets the steps, actions, step-action map and configuration defaults.
        /// </summary>
        public override string[] Meta => new[]
        {
            "Steps\n" +
            "\tQueryData|Title=Query the cluster\n" +
            "\tLoadXmlConfiguration|Title=Load the XML template\n" +
            "\tBuildWorkflow|Title=Build the deployment workflow\n" +
            "\tDeploy|Title=Deploy the storage servers|Parallel=True\n" +
            "\tFinish|Title=Configure the cluster\n" +
            ".\n" +
            "Actions\n" +
            "\tQuery|Title=Query the cluster\n" +
            "\t\tLogin|Title=Log in to the Proxmox cluster|NoRetry=True|Installation\n" +
            "\t\tNodes|Title=Query the cluster nodes|NoRetry=True|Installation\n" +
            "\t\tSettings|Title=Query the storages, disks and networks of the nodes|NoRetry=True|Installation\n" +
            "\tLoad|Title=Load the XML template\n" +
            "\t\tReadXmlTemplate|Title=Read the XML template|NoRetry=True|Installation\n" +
            "\t\tBuildConfiguration|Title=Load the expert pool configuration|NoRetry=True|Installation\n" +
            BuildMeta +
            "\tDeploy|Title=Deploy\n" +
            "\tCluster|Title=Cluster\n" +
            ".\n" +
            "@QueryData\nQuery^(Login,Nodes,Settings)\n" +
            "@LoadXmlConfiguration\nLoad^(ReadXmlTemplate,BuildConfiguration)\n" +
            BuildMap +
            ".\n" +
            "CpuCount=4|RamSizeMb=8192|DiskMaxSizeBytes=107374182400|VmSockets=1|TimeoutInMinutes=60|AdministratorName=Administrator|LanguagePackTag=en-US|" +
            "CpuProcessor=host|NetworkModel=virtio|ScsiHardware=virtio-scsi-single|OStype=win11|VmBIOS=ovmf|VmHardwareModel=q35|VirtualMachineAgent=1\n" +
            ".\n"
        };

        #endregion

        #region State

        /// <summary>
        /// Gets the online nodes the last query found.
        /// </summary>
        private ProxmoxHostConfiguration[] QueriedHosts { get; set; } = new ProxmoxHostConfiguration[0];

        private ProxmoxXmlConfigurationTemplate _xmlTemplate;

        private WinEngine WinEngine => (WinEngine)Engine;

        #endregion

        /// <summary>
        /// Binds the actions to the 001 actions they run.
        /// </summary>
        public override void SetMethods()
        {
            SetMethod("Query^Login", Login);
            SetMethod("Query^Nodes", QueryNodes);
            SetMethod("Query^Settings", QuerySettings);
            SetMethod("Load^ReadXmlTemplate", ReadXmlTemplate);
            SetMethod("Load^BuildConfiguration", ApplyXmlTemplate);
            SetBuildMethods();
        }

        #region Helpers

        /// <summary>
        /// Turns the result of a 001 action into the action's result.
        /// </summary>
        private static OperationActionResult Run(OperationAction parent, ActionResult result)
        {
            if (result.State == ResultState.Passed)
                return OperationActionResult.Passed;
            parent.Details = $"{parent.Caption}: {result.State}";
            return OperationActionResult.Failed;
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region QueryData

        private OperationActionResult Login(OperationAction parent)
        {
            // A new login talks to the configured cluster with a new client.
            ProxmoxClusterClient.ResetClient();
            return Run(parent, new QueryProxmoxCluster
            {
                ComputerName = Configuration.ClusterConnection?.Host,
                Credential = Configuration.ClusterConnection?.Credential
            }.Execute());
        }

        private List<string> _nodeNames = new List<string>();

        private OperationActionResult QueryNodes(OperationAction parent)
        {
            var result = new QueryProxmoxClusterNodes { ComputerName = Configuration.ClusterConnection.Host }.Execute();
            _nodeNames = result.Nodes.Where(n => n.Status == ProxmoxNodeStatus.online).Select(n => n.Name).ToList();
            if (_nodeNames.Count == 0)
            {
                parent.Details = "No node of the cluster is online.";
                return OperationActionResult.Failed;
            }
            return Run(parent, result);
        }

        private OperationActionResult QuerySettings(OperationAction parent)
        {
            var hosts = new List<ProxmoxHostConfiguration>();
            var vmStorages = new List<StorageConfiguration>();
            var isoStorages = new List<StorageConfiguration>();
            var disks = new List<DiskConfiguration>();
            var adapters = new List<PhysicalAdapterConfiguration>();
            var bridges = new List<NetworkBridgeConfiguration>();

            foreach (var node in _nodeNames)
            {
                var settings = new QueryProxmoxSettings { ComputerName = node }.Execute();
                var resources = new proxmoxCPUandRAMprerequisite { ComputerName = node }.Execute();

                hosts.Add(new ProxmoxHostConfiguration
                {
                    Id = node,
                    Name = node,
                    ComputerName = DefaultComputerName(node),
                    CpuCount = (int)resources.ActualCpuCount,
                    RamSizeMb = (long)(resources.ActualRamSize / MegaByte)
                });
                vmStorages.AddRange(settings.VmDiskStorages.Select(s => new StorageConfiguration { HypervisorId = node, Name = s.Name, AvailableSize = s.Available, TotalSize = s.Total, UsedSize = s.Used }));
                isoStorages.AddRange(settings.IsoDiskStorages.Select(s => new StorageConfiguration { HypervisorId = node, Name = s.Name, AvailableSize = s.Available, TotalSize = s.Total, UsedSize = s.Used }));
                disks.AddRange(settings.AvailableDisks.Select(d => new DiskConfiguration { HypervisorId = node, Name = d.DevPath, Size = d.Size, Id_Link = d.Id_Link }));
                bridges.AddRange(settings.Bridges.Select(b => new NetworkBridgeConfiguration
                {
                    HypervisorId = node,
                    Id = b.Name,
                    InventoryId = b.Name,
                    Name = b.Name,
                    IsReadOnly = true,
                    IsActive = b.Active,
                    IsManagement = !string.IsNullOrEmpty(b.Gateway),
                    VlanAware = b.VlanAware,
                    Operation = ConfigurationOperation.Existing
                }));
                adapters.AddRange(settings.Adapters.Select(a =>
                {
                    var bridge = settings.Bridges.FirstOrDefault(b => (b.BridgePorts ?? string.Empty).Split(' ').Contains(a.Name));
                    return new PhysicalAdapterConfiguration { HypervisorId = node, InventoryId = a.Name, Name = a.Name, NetworkBridgeId = bridge?.Name, IsBound = bridge != null };
                }));

                var managementBridge = settings.Bridges.FirstOrDefault(b => !string.IsNullOrEmpty(b.Gateway) && !string.IsNullOrEmpty(b.Address));
                hosts.Last().ManagementAddress = managementBridge?.Address;
                if (managementBridge != null && hosts.Count == 1)
                    DefaultManagementNetwork(managementBridge);
            }

            QueriedHosts = hosts.ToArray();
            Configuration.Hypervisors = QueriedHosts;
            Configuration.VMStorages = vmStorages.ToArray();
            Configuration.ISOStorages = isoStorages.ToArray();
            Configuration.AvailableDisks = disks.ToArray();
            Configuration.PhysicalAdapters = adapters.ToArray();
            Configuration.NetworkBridges = bridges.ToArray();

            // Each node's management bridge carries the management network.
            var management = Configuration.Networks.FirstOrDefault(n => n.NetworkType == NetworkType.Management);
            if (management != null)
            {
                Configuration.NetworkBindings = Configuration.NetworkBindings
                    .Concat(bridges.Where(b => b.IsManagement).GroupBy(b => b.HypervisorId).Select(g => g.First())
                        .Where(b => !Configuration.NetworkBindings.Any(nb => Same(nb.HypervisorId, b.HypervisorId) && Same(nb.NetworkName, management.Name)))
                        .Select(b => new NetworkBinding { HypervisorId = b.HypervisorId, NetworkName = management.Name, NetworkBridgeId = b.Id }))
                    .ToArray();
            }

            return OperationActionResult.Passed;
        }

        /// <summary>
        /// Returns the default VM name of a node: the configured prefix and the node name, at most 15 characters.
        /// </summary>
        private string DefaultComputerName(string node)
        {
            var name = new string(((Configuration.Prefix ?? string.Empty) + node).Where(c => char.IsAsciiLetterOrDigit(c) || c == '-').ToArray());
            return name.Length > 15 ? name.Substring(0, 15) : name;
        }

        /// <summary>
        /// Makes the network of the node's management bridge the management network, when none is configured.
        /// </summary>
        private void DefaultManagementNetwork(ProxmoxNetworkDevice bridge)
        {
            if (Configuration.Networks.Any(n => n.NetworkType == NetworkType.Management))
                return;

            var address = IPAddress.Parse(bridge.Address).GetAddressBytes();
            var mask = IPAddress.Parse(bridge.Netmask).GetAddressBytes();
            Configuration.Networks = Configuration.Networks.Concat(new[]
            {
                new NetworkConfiguration
                {
                    Name = "Management",
                    NetworkType = NetworkType.Management,
                    Network = new IPAddress(address.Select((b, i) => (byte)(b & mask[i])).ToArray()),
                    Cidr = (byte)Integrations.Common.Net.IPNetwork.CalculateCidr(IPAddress.Parse(bridge.Netmask)),
                    DefaultGateway = IPAddress.Parse(bridge.Gateway)
                }
            }).ToArray();
        }

        #endregion

        #region LoadXmlConfiguration

        private OperationActionResult ReadXmlTemplate(OperationAction parent)
        {
            try
            {
                _xmlTemplate = XmlTemplateReader<ProxmoxXmlConfigurationTemplate>.DeserializeXmlTemplate(Configuration.XmlConfigurationPath);
                return OperationActionResult.Passed;
            }
            catch
            {
                // Nothing to ask the user about: the load has failed.
                Configuration.ExpertPoolConfigPopupShown = true;
                throw;
            }
        }

        /// <summary>
        /// Applies the XML template read to the configuration. A template with an expert pool section that is neither
        /// enabled nor asked about yet fails, so that the wizard can ask; every other outcome marks the question done.
        /// </summary>
        private OperationActionResult ApplyXmlTemplate(OperationAction parent)
        {
            var xml = _xmlTemplate;
            if (xml.PoolSettings != null && !Configuration.LoadExpertPoolConfigEnabled && !Configuration.ExpertPoolConfigPopupShown)
            {
                parent.Details = "The XML template holds an expert pool configuration. Load it?";
                return OperationActionResult.Failed;
            }
            Configuration.ExpertPoolConfigPopupShown = true;

            var xmlHosts = xml.Hypervisors ?? new HostConfiguration[0];
            var hosts = xmlHosts.Select(xmlHost => QueriedHosts.FirstOrDefault(h => Same(h.Id, xmlHost.Id ?? xmlHost.Name))).ToList();
            var missing = xmlHosts.Where((xmlHost, i) => hosts[i] == null).FirstOrDefault();
            if (missing != null)
            {
                parent.Details = $"The node {missing.Name ?? missing.Id} of the XML template is not an online node of the cluster.";
                return OperationActionResult.Failed;
            }
            for (var i = 0; i < hosts.Count; i++)
            {
                var xmlHost = xmlHosts[i];
                var host = hosts[i];
                host.ComputerName = xmlHost.ComputerName;
                var vmStorage = Configuration.VMStorages.FirstOrDefault(s => Same(s.HypervisorId, host.Id) && s.Name == xmlHost.VMStorage);
                host.TargetVMStorageDevice = vmStorage == null ? null : new Integrations.Common.Models.Infrastructure.VMDiskStorageDrive(host.Id, vmStorage.Name)
                {
                    AvailableSize = vmStorage.AvailableSize, TotalSize = vmStorage.TotalSize, UsedSize = vmStorage.UsedSize
                };
                var isoStorage = Configuration.ISOStorages.FirstOrDefault(s => Same(s.HypervisorId, host.Id) && s.Name == xmlHost.ISOStorage);
                host.TargetISOStorageDevice = isoStorage == null ? null : new Integrations.Common.Models.Infrastructure.ISODiskStorageDrive(host.Id, isoStorage.Name)
                {
                    AvailableSize = isoStorage.AvailableSize, TotalSize = isoStorage.TotalSize, UsedSize = isoStorage.UsedSize
                };
            }

            Configuration.Hypervisors = hosts.ToArray();
            Configuration.CpuCount = xml.CpuCount;
            Configuration.RamSizeMb = xml.RamSizeMb;
            Configuration.DiskMaxSizeBytes = xml.DiskMaxSizeBytes;
            Configuration.TimeZoneId = xml.TimeZoneId;
            Configuration.LanguagePackTag = xml.LanguagePackTag;
            Configuration.AutoCreatePool = xml.AutoCreatePool;
            Configuration.Networks = xml.Networks ?? new NetworkConfiguration[0];
            Configuration.NetworkBindings = xml.NetworkBindings ?? new NetworkBinding[0];
            Configuration.CustomPorts = xml.CustomPorts ?? new CustomPortConfiguration[0];
            Configuration.NetworkBridges = Configuration.NetworkBridges.Where(b => b.Operation == ConfigurationOperation.Existing)
                .Concat((xml.NetworkBridges ?? new NetworkBridgeConfiguration[0]).Where(b => b.Operation == ConfigurationOperation.Set))
                .ToArray();
            foreach (var adapter in Configuration.PhysicalAdapters)
            {
                var saved = xml.PhysicalAdapters?.FirstOrDefault(a => Same(a.HypervisorId, adapter.HypervisorId) && Same(a.InventoryId, adapter.InventoryId));
                if (saved != null)
                {
                    adapter.NetworkBridgeId = saved.NetworkBridgeId;
                    adapter.IsBound = saved.IsBound;
                }
            }
            Configuration.PoolSettings = Configuration.LoadExpertPoolConfigEnabled ? xml.PoolSettings : null;

            // BuildWorkflow loads this file no more: the user's later changes stay.
            _loadedXmlPath = Configuration.XmlConfigurationPath;
            return OperationActionResult.Passed;
        }

        #endregion
    }
}
