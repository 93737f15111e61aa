using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Engine.Common.Collections;
using EvveVex.SmartDeployment.Engine.Model;
using Action = EvveVex.SmartDeployment.Engine.Model.Action;

namespace EvveVex.SmartDeployment.Templates.ProxmoxGuestOS
{
    public partial class ProxmoxGuestOsDeploymentTemplate
    {
        #region Per-server workflow

        /// <summary>
        /// What the deployment of one VM learns on the way.
        /// </summary>
        private class VmDeployment
        {
            public ProxmoxHostConfiguration Host;
            public string VmId;
            public Dictionary<string, string> MacAddresses = new Dictionary<string, string>();
            public string AutounattendPath;
        }

        /// <summary>
        /// Builds the per-server workflow that the Deploy step runs: one container action per VM, its actions in the
        /// order their inputs impose.
        /// </summary>
        private OperationActionResult BuildConfiguration(OperationAction parent)
        {
            var deployStep = Steps["Deploy"];
            var deployRoot = Actions["Deploy"];
            StepActionMap.RemoveAll(t => t.Item1 == deployStep);
            deployRoot.Children.Clear();

            var vmId = NextVmId();
            foreach (var host in Configuration.Hypervisors.OrderBy(h => h.Name))
            {
                var vm = new VmDeployment { Host = host, VmId = (vmId++).ToString() };
                var server = deployRoot.AddChildOperation(new ContainerAction { Name = host.ComputerName, Title = host.ComputerName });
                Add(deployStep, server, "ProxmoxUploadFileAction", "Upload the installation image", p => UploadInstallationMedia(vm));
                if (Configuration.NetworkBridges.Any(b => b.Operation == ConfigurationOperation.Set && Same(b.HypervisorId, host.Id)))
                    Add(deployStep, server, "CreateProxmoxNetwork", "Create the network bridges", p => CreateBridges(vm));
                Add(deployStep, server, "CreateProxmoxVirtualMachine", "Create the virtual machine", p => CreateVirtualMachine(vm));
                if (PoolDevices(host).Any())
                    Add(deployStep, server, "ProxmoxAssignStorage", "Pass the pool disks to the virtual machine", p => Passed(new ProxmoxAssignStorage
                    {
                        ComputerName = host.Id, VirtualMachineId = vm.VmId, ScsiHardware = Configuration.ScsiHardware,
                        StorageDeviceIds = PoolDevices(host).ToDictionary(d => d.Id, d => d.SerialId ?? ProxmoxScsiSerialId.GenerateRandomId(20))
                    }.Execute()));
                Add(deployStep, server, "ProxmoxAttachVmNetworks", "Connect the virtual machine's networks", p => Passed(new ProxmoxAttachVmNetworks
                {
                    ComputerName = host.Id, VirtualMachineId = vm.VmId, NetworkMapping = NetworkMapping(host)
                }.Execute()));
                Add(deployStep, server, "ProxmoxQueryMacAddress", "Read the network adapters' MAC addresses", p =>
                {
                    vm.MacAddresses = new ProxmoxQueryMacAddress { ComputerName = host.Id, VirtualMachineId = vm.VmId }.Execute().MacAddressDict;
                    return OperationActionResult.Passed;
                });
                Add(deployStep, server, "CreateAutounattendIso", "Build the unattended setup image", p => CreateAutounattendIso(vm));
                Add(deployStep, server, "UploadAutounattendIso", "Upload the unattended setup image", p => FollowTask(host, new ProxmoxUploadFileAction
                {
                    ComputerName = host.Id, SourcePath = vm.AutounattendPath, DestinationStorage = host.ISOStorage, Content = "iso"
                }.Execute().UPId));
                Add(deployStep, server, "ProxmoxAttachVMIsoDevice", "Insert the unattended setup image", p => Passed(new ProxmoxAttachVMIsoDevice
                {
                    ComputerName = host.Id, VirtualMachineId = vm.VmId, StorageDevice = host.ISOStorage, IsoName = Path.GetFileName(vm.AutounattendPath), Index = 1
                }.Execute()));
                Add(deployStep, server, "ProxmoxStartVirtualMachine", "Start the virtual machine", p => FollowTask(host, new ProxmoxStartVirtualMachine
                {
                    ComputerName = host.Id, VirtualMachineId = vm.VmId
                }.Execute().UPId));
                AddStorageServerActions(deployStep, server, vm);
            }
            BuildClusterActions();
            return OperationActionResult.Passed;
        }

        /// <summary>
        /// Adds an action to a server's container and to the step.
        /// </summary>
        private void Add(NTree<Step> step, NTree<Action> server, string name, string title, OperationAction.MethodSimpleDelegate method)
        {
            var action = server.AddChildOperation(new InstallationAction { Name = name, Title = title, NoRetry = true });
            ((OperationAction)action.Data).Methods[OperationActionMethodType.Main] = (parent, e) => method(parent);
            StepActionMap.Add(Tuple.Create(step, action));
        }

        private static OperationActionResult Passed(ActionResult result)
        {
            if (result.State != ResultState.Passed)
                throw new InvalidOperationException($"The action returned {result.State}.");
            return OperationActionResult.Passed;
        }

        /// <summary>
        /// Waits for a node task to end, within the deployment timeout.
        /// </summary>
        private OperationActionResult FollowTask(ProxmoxHostConfiguration host, string upid)
        {
            if (string.IsNullOrEmpty(upid) || !upid.StartsWith("UPID:"))
                throw new InvalidOperationException($"The action returned no node task id ({upid}).");
            var wait = System.Threading.Tasks.Task.Run(() => new ProxmoxQueryTaskStatus { ComputerName = host.Id, TaskId = upid, IntervalInSeconds = 1 }.Execute());
            if (!wait.Wait(TimeSpan.FromMinutes(Configuration.TimeoutInMinutes), WinEngine.AbortToken))
                throw new TimeoutException($"The task {upid} did not end within {Configuration.TimeoutInMinutes} minutes.");
            var status = wait.Result;
            if (status.State != ResultState.Passed || status.ExitStatus != "OK")
                throw new InvalidOperationException($"The task {upid} ended with {status.ExitStatus}.");
            return OperationActionResult.Passed;
        }

        /// <summary>
        /// Returns the first VM id above those in use on the chosen nodes.
        /// </summary>
        private long NextVmId()
        {
            var used = Configuration.Hypervisors.SelectMany(h => new QueryProxmoxSettings { ComputerName = h.Id }.Execute().VirtualMachines ?? new ProxmoxVirtualMachine[0]).Select(v => v.VmId);
            return Math.Max(100, used.DefaultIfEmpty(0).Max() + 1);
        }

        private OperationActionResult UploadInstallationMedia(VmDeployment vm)
        {
            var result = new ProxmoxUploadFileAction
            {
                ComputerName = vm.Host.Id, SourcePath = Configuration.SysprepIsoPath, DestinationStorage = vm.Host.ISOStorage, Content = "iso", SkipIfExists = true
            }.Execute();
            return result.IsSkipped ? OperationActionResult.Passed : FollowTask(vm.Host, result.UPId);
        }

        /// <summary>
        /// Creates the node's bridges that are set to be created, with their ports and the node's initiator address on
        /// their networks, and reloads the node's network.
        /// </summary>
        private OperationActionResult CreateBridges(VmDeployment vm)
        {
            var host = vm.Host;
            foreach (var bridge in Configuration.NetworkBridges.Where(b => b.Operation == ConfigurationOperation.Set && Same(b.HypervisorId, host.Id)))
            {
                var ports = Configuration.PhysicalAdapters.Where(a => Same(a.HypervisorId, host.Id) && Same(a.NetworkBridgeId, bridge.Id)).Select(a => a.Name);
                Passed(new CreateProxmoxNetwork { ComputerName = host.Id, Iface = bridge.Name, Type = "bridge", AutoStart = true, BridgePorts = string.Join(" ", ports) }.Execute());

                // The node's initiator address on the networks bound to the new bridge.
                foreach (var network in Configuration.Networks.Where(n => Configuration.NetworkBindings.Any(b => Same(b.HypervisorId, host.Id) && Same(b.NetworkName, n.Name) && Same(b.NetworkBridgeId, bridge.Id))))
                {
                    // The action sets no result state: it throws when the node refuses the address.
                    var initiator = CustomPort(host, network)?.InitiatorIP;
                    if (initiator != null)
                        new ProxmoxConfigureHostNetworkBridge { ComputerName = host.Id, NetworkBridge = bridge.Name, IpAddress = initiator, Cidr = network.Cidr }.Execute();
                }
            }
            return FollowTask(host, new ProxmoxReloadNetworkConfiguration { ComputerName = host.Id }.Execute().UPId);
        }

        private OperationActionResult CreateVirtualMachine(VmDeployment vm)
        {
            var host = vm.Host;
            var result = new CreateProxmoxVirtualMachine
            {
                ComputerName = host.Id, VirtualMachineId = vm.VmId, DisplayName = host.ComputerName, CpuCount = Configuration.CpuCount,
                CpuProcessor = Configuration.CpuProcessor, RamSizeMb = Configuration.RamSizeMb, DiskSizeGB = Configuration.DiskMaxSizeBytes / (1024UL * 1024 * 1024),
                TargetVMStorageDeviceName = host.VMStorage, IsoFileName = Path.GetFileName(Configuration.SysprepIsoPath), TargetISOStorageDeviceName = host.ISOStorage,
                VirtualMachineAgent = Configuration.VirtualMachineAgent, ScsiHardware = Configuration.ScsiHardware, VmHardwareModel = Configuration.VmHardwareModel,
                VmArchitecture = Configuration.VmArchitecture, VmMemoryBalloon = Configuration.VmMemoryBalloon, VmBIOS = Configuration.VmBIOS,
                VmSockets = Configuration.VmSockets, OStype = Configuration.OStype, OnBoot = true
            }.Execute();
            Passed(result);
            return FollowTask(host, result.UPId);
        }

        /// <summary>
        /// Returns the VM's adapters: one per network, on the bridge the network is bound to on the node, in the
        /// order of the networks (the management network first).
        /// </summary>
        private Dictionary<int, string> NetworkMapping(ProxmoxHostConfiguration host)
        {
            var mapping = new Dictionary<int, string>();
            foreach (var network in OrderedNetworks())
            {
                var binding = Configuration.NetworkBindings.First(b => Same(b.HypervisorId, host.Id) && Same(b.NetworkName, network.Name));
                var bridge = Configuration.NetworkBridges.First(b => Same(b.HypervisorId, host.Id) && Same(b.Id, binding.NetworkBridgeId));
                var port = CustomPort(host, network);
                mapping[mapping.Count] = $"{Configuration.NetworkModel},bridge={bridge.Name}" + (port != null && port.VlanId > 0 ? $",tag={port.VlanId}" : string.Empty);
            }
            return mapping;
        }

        private IEnumerable<NetworkConfiguration> OrderedNetworks()
        {
            return Configuration.Networks.OrderBy(n => n.NetworkType == NetworkType.Management ? 0 : 1);
        }

        private CustomPortConfiguration CustomPort(ProxmoxHostConfiguration host, NetworkConfiguration network)
        {
            return Configuration.CustomPorts?.FirstOrDefault(p => p.UseExpertMode && Same(p.HypervisorId, host.Id) && Same(p.NetworkName, network.Name));
        }

        private OperationActionResult CreateAutounattendIso(VmDeployment vm)
        {
            var management = OrderedNetworks().First();
            var address = CustomPort(vm.Host, management)?.IpAddress
                          ?? throw new InvalidOperationException($"No address of the network {management.Name} is set for the VM {vm.Host.ComputerName}.");
            var macs = vm.MacAddresses.OrderBy(m => int.Parse(m.Key.Substring(3))).Select(m => m.Value).ToArray();
            vm.AutounattendPath = Path.Combine(Path.GetTempPath(), $"autounattend-{vm.Host.ComputerName.ToLowerInvariant()}.iso");
            return Passed(new CreateAutounattendIso
            {
                Path = vm.AutounattendPath, ImageName = Configuration.SysprepImageName, LicenseKey = Configuration.LicenseKey ?? string.Empty,
                VirtualMachineName = vm.Host.ComputerName, AdministratorPassword = Configuration.AdministratorPassword,
                InterfaceId = macs.First(), IscsiInterfaces = macs.Skip(1).ToArray(),
                IpAddress = address, Cidr = management.Cidr, DefaultGateway = management.DefaultGateway,
                DnsServers = management.DnsServers, LanguagePackTag = Configuration.LanguagePackTag
            }.Execute());
        }

        #endregion
    }
}
