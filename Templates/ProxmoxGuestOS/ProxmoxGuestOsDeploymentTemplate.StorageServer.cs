using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using EvveVex.Executive;
using EvveVex.Executive.Scsi;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs;
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Engine.Common.Collections;
using EvveVex.SmartDeployment.Engine.Model;
using Action = EvveVex.SmartDeployment.Engine.Model.Action;

namespace EvveVex.SmartDeployment.Templates.ProxmoxGuestOS
{
    public partial class ProxmoxGuestOsDeploymentTemplate
    {
        #region Storage server in the VM

        /// <summary>
        /// Gets the account the storage server and its pool are managed with: the configured pool management account, else DcsAdmin.
        /// </summary>
        private string DcsAdminUserName => string.IsNullOrEmpty(Configuration.PoolManagementUsername) ? "DcsAdmin" : Configuration.PoolManagementUsername;

        private readonly object _dcsAdminLock = new object();

        private NetworkCredential VmAdministrator => new NetworkCredential(Configuration.AdministratorName, Configuration.AdministratorPassword);

        private NetworkCredential DcsAdmin => new NetworkCredential(DcsAdminUserName, Configuration.DcsAdminPassword);

        /// <summary>
        /// Gets the VM's address on the management network.
        /// </summary>
        private string VmAddress(ProxmoxHostConfiguration host)
        {
            return CustomPort(host, OrderedNetworks().First())?.IpAddress?.ToString() ?? host.ComputerName;
        }

        /// <summary>
        /// Adds the storage server's configuration to a VM's workflow: once the server answers, its DcsAdmin account,
        /// the roles of its ports, its pool; then the setup images are ejected.
        /// </summary>
        private void AddStorageServerActions(NTree<Step> step, NTree<Action> server, VmDeployment vm)
        {
            var host = vm.Host;
            Add(step, server, "ExecutiveConnectionPrerequisite", "Wait for the storage server", p => WaitForStorageServer(host));
            Add(step, server, "UserInstallAction", "Add the DcsAdmin account", p =>
            {
                // The account belongs to the server group: the first VM of the group adds it.
                lock (_dcsAdminLock)
                {
                    if (ServiceProxy.Connect(VmAddress(host), VmAdministrator).StorageProxy.GetUsers().Any(u => u.Name == DcsAdminUserName))
                        return OperationActionResult.Passed;
                    return Passed(new UserInstallAction { ComputerName = VmAddress(host), Credential = VmAdministrator, NewUserCredential = DcsAdmin }.Execute());
                }
            });
            if (PortRoles(host).Any())
                Add(step, server, "ServerPortRoleInstallAction", "Set the roles of the server ports", p => SetPortRoles(host));
            if (Configuration.AutoCreatePool)
                Add(step, server, "PoolInstallAction", "Create the storage pool", p => CreatePool(host));
            Add(step, server, "ProxmoxUnmountIsoImages", "Eject the setup images", p => Passed(new ProxmoxUnmountIsoImages
            {
                ComputerName = host.Id, VirtualMachineId = vm.VmId
            }.Execute()));
        }

        /// <summary>
        /// Waits, within the deployment timeout, until the storage server installed by the VM's setup answers.
        /// </summary>
        private OperationActionResult WaitForStorageServer(ProxmoxHostConfiguration host)
        {
            var until = DateTime.UtcNow.AddMinutes(Configuration.TimeoutInMinutes);
            while (true)
            {
                try
                {
                    return Passed(new ExecutiveConnectionPrerequisite { ComputerName = VmAddress(host), Credential = VmAdministrator }.Execute());
                }
                catch (Exception) when (DateTime.UtcNow < until && !WinEngine.IsAborting)
                {
                    WinEngine.AbortToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(5));
                }
            }
        }

        /// <summary>
        /// Returns the server port roles of the VM: the address of its port on each target or isolated network.
        /// </summary>
        private IEnumerable<KeyValuePair<string, PortRole>> PortRoles(ProxmoxHostConfiguration host)
        {
            foreach (var network in Configuration.Networks.Where(n => n.NetworkType == NetworkType.Target || n.NetworkType == NetworkType.Isolated))
            {
                var address = CustomPort(host, network)?.IpAddress;
                if (address != null)
                    yield return new KeyValuePair<string, PortRole>(address.ToString(), network.NetworkType == NetworkType.Target ? PortRole.Target : PortRole.HAMirror);
            }
        }

        private OperationActionResult SetPortRoles(ProxmoxHostConfiguration host)
        {
            var ports = ServiceProxy.Connect(VmAddress(host), VmAdministrator).StorageProxy.GetPorts().OfType<ServeriScsiPortData>().ToArray();
            foreach (var role in PortRoles(host))
            {
                var port = ports.FirstOrDefault(p => p.PortConfigInfo?.PortalsConfig?.Any(c => c.Address == role.Key) == true)
                           ?? throw new InvalidOperationException($"The storage server {host.ComputerName} has no port with the address {role.Key}.");
                Passed(new ServerPortRoleInstallAction
                {
                    ComputerName = VmAddress(host), Credential = VmAdministrator, PhysicalName = port.PhysicalName, PortRole = role.Value,
                    Timeout = TimeSpan.FromMinutes(Configuration.TimeoutInMinutes)
                }.Execute());
                if (role.Value == PortRole.Target && Configuration.PinVmInitiatorIqn)
                    Passed(new ServerPortIqnInstallAction
                    {
                        ComputerName = VmAddress(host), Credential = VmAdministrator, PhysicalName = port.PhysicalName, ServerName = host.ComputerName,
                        PortName = port.PhysicalName, Timeout = TimeSpan.FromMinutes(Configuration.TimeoutInMinutes)
                    }.Execute());
            }
            return OperationActionResult.Passed;
        }

        /// <summary>
        /// Creates the VM's pool: from the expert pool section (its disks by their SCSI serial, tiers and allocation
        /// unit), else from every unused disk.
        /// </summary>
        private OperationActionResult CreatePool(ProxmoxHostConfiguration host)
        {
            var pool = Configuration.PoolSettings?.FirstOrDefault(p => Same(p.HostName, host.Id));
            if (pool == null)
                return Passed(new PoolInstallAction { ComputerName = VmAddress(host), Credential = VmAdministrator, ServerName = host.ComputerName }.Execute());
            return Passed(new PoolInstallExAction
            {
                ComputerName = VmAddress(host), Credential = VmAdministrator, ServerName = host.ComputerName, SAU = uint.Parse(pool.SauSize),
                MaxTier = pool.MaxTier, PhysicalDiskSerialIdTierMap = pool.StorageDevices.Where(d => d.IsSelected).ToDictionary(d => d.SerialId, d => d.Tier)
            }.Execute());
        }

        #endregion

        #region Cluster

        /// <summary>
        /// Builds the Finish step: the plugin on every node, the storage class, and each node's preferred server (its own VM's).
        /// </summary>
        private void BuildClusterActions()
        {
            var step = Steps["Finish"];
            var cluster = Actions["Cluster"];
            StepActionMap.RemoveAll(t => t.Item1 == step);
            cluster.Children.Clear();

            var nodes = Configuration.Hypervisors.OrderBy(h => h.Name).ToArray();
            var credential = new NetworkCredential(NodeUserName, Configuration.ClusterConnection?.Credential?.Password);
            foreach (var host in nodes)
            {
                var node = cluster.AddChildOperation(new ContainerAction { Name = host.Id, Title = host.Name });
                if (!string.IsNullOrEmpty(Configuration.PluginInstallerPath))
                    Add(step, node, "InstallProxmoxPlugin", "Install the storage plugin", p =>
                    {
                        // The upload's result holds the path it wrote on the node.
                        var upload = new ProxmoxUploadToTmpAction { ComputerName = NodeAddress(host), SourcePath = Configuration.PluginInstallerPath, SshUser = credential.UserName, SshPassword = credential.Password }.Execute();
                        Passed(upload);
                        return Passed(new InstallProxmoxPlugin { ComputerName = NodeAddress(host), Credential = credential, RemoteDebPath = upload.UPId }.Execute());
                    });
            }

            var first = cluster.Children.First();
            Add(step, first, "AddSSYStorageClass", "Add the storage class", p => Passed(new AddSSYStorageClass
            {
                ComputerName = NodeAddress(nodes[0]), NodeUsername = credential.UserName, NodePassword = credential.Password,
                Credential = VmAdministrator, isAutoCreatePool = Configuration.AutoCreatePool, VMips = string.Join(",", nodes.Select(VmAddress)),
                VMUserName = DcsAdmin.UserName, VMPassword = DcsAdmin.Password, Nodes = string.Join(",", nodes.Select(h => h.Id)),
                TargetPorts = nodes.SelectMany(h => PortRoles(h).Where(r => r.Value == PortRole.Target)
                    .Select(r => new Dictionary<string, string> { { "IpAddress", r.Key }, { "Name", h.ComputerName } })).ToList()
            }.Execute()));

            foreach (var host in nodes)
            {
                Add(step, cluster.Children.First(n => n.Name == host.Id), "ProxmoxPreferredServer", "Prefer the node's own storage server", p =>
                {
                    var server = ServiceProxy.Connect(VmAddress(host), VmAdministrator).StorageProxy.GetServers().Single(s => Same(s.HostName, host.ComputerName));
                    return Passed(new ProxmoxPreferredServer { ComputerName = VmAddress(host), Credential = VmAdministrator, ClientName = host.Id, ServerId = server.Id }.Execute());
                });
            }
        }

        #endregion
    }
}
