/*
 * Gathers a Hyper-V host's inventory in one pass over the virtualization provider. It collects the
 * service settings, the external ports, the virtual switches, the storage lists, and every
 * computer system except the host itself. It also pairs each switch with its setting data and with
 * the external ports it is bound to. Ports and switches are read once into arrays and shared by
 * these pairings. The two pairing sequences are lazy and query the service again when enumerated.
 */
namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    using Common.Management;
    using EvveVex.Integrations.Common.Management;
    using EvveVex.Integrations.Common.Management.root.Microsoft.Windows.Storage;
    using EvveVex.Integrations.Common.Management.root.virtualization.v2;
    using EvveVex.SmartDeployment.Common.Entity;
    using EvveVex.SmartDeployment.Common.Logging;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class QueryHypervInventoryResult : ManagementActionResult
    {
        public Msvm_VirtualSystemManagementServiceSettingData VirtualSystemServiceSettingData { get; set; }

        public IEnumerable<Msvm_ExternalEthernetPort> ExternalPorts { get; set; }

        public IEnumerable<Msvm_VirtualEthernetSwitch> VirtualSwitches { get; set; }

        public IEnumerable<Tuple<Msvm_VirtualEthernetSwitch, Msvm_ExternalEthernetPort>> SwitchPorts { get; set; }

        public IEnumerable<Tuple<Msvm_VirtualEthernetSwitch, Msvm_VirtualEthernetSwitchSettingData>> SwitchSettings { get; set; }

        public IEnumerable<Msvm_DiskDrive> AvailableStorage { get; set; }

        public IEnumerable<MSFT_Disk> AllAvailableStorage { get; set; }

        public IEnumerable<Msvm_ComputerSystem> VirtualMachines { get; set; }
    }

    public class QueryHypervInventory : ManagementAction<QueryHypervInventoryResult>
    {
        public override QueryHypervInventoryResult Execute()
        {
            QueryHypervInventoryResult result = base.Execute() ?? new QueryHypervInventoryResult();

            try
            {
                var service = VirtualizationManagementProxy.Connect(ComputerName, Credential);

                // First throws if the provider returns no management service; its SystemName is
                // used only to exclude the host from the machine list.
                var systemName = service.GetInstances<Msvm_VirtualSystemManagementService>().First().SystemName;

                // EscapeParam is applied before the name is placed inside the quoted WQL
                // condition. The condition drops the instance whose Name equals the service's
                // SystemName.
                var virtualMachines = service.GetInstances<Msvm_ComputerSystem>(
                    $"Name != \"{ManagementService.EscapeParam(systemName)}\"");

                result.VirtualSystemServiceSettingData = service.GetInstances<Msvm_VirtualSystemManagementServiceSettingData>().First();
                // Both arrays are materialised because each is read more than once: by
                // GetSwitchPorts, by the SwitchSettings projection, and as stored results.
                var ports = service.GetInstances<Msvm_ExternalEthernetPort>().ToArray();
                var switches = service.GetInstances<Msvm_VirtualEthernetSwitch>().ToArray();

                result.VirtualMachines = virtualMachines;
                // GetSwitchPorts is an iterator, so no switch-port query runs until SwitchPorts is
                // enumerated. Errors then arise in the caller, outside this try and its logging.
                result.SwitchPorts = GetSwitchPorts(service, switches, ports);
                // This projection is deferred as well. For each switch it takes the first
                // associated setting data, and First throws at enumeration time if a switch has
                // none.
                result.SwitchSettings = switches.Select(s => 
                    new Tuple<Msvm_VirtualEthernetSwitch, Msvm_VirtualEthernetSwitchSettingData>(s, service.GetAssociators<Msvm_VirtualEthernetSwitchSettingData>(s.Path).First()));
                result.ExternalPorts = ports;
                result.VirtualSwitches = switches;
                result.AvailableStorage = service.GetAvailableStorage();
                result.AllAvailableStorage = service.GetAllAvailableStorage();
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);
                throw;
            }

            result.State = ResultState.Success;
            return result;
        }

        /// <summary>
        /// Loads each switch's first setting data, then that setting's port allocations whose
        /// HostResource is non-empty. Each allocation is matched to the first external port whose
        /// Path appears in HostResource, compared case-insensitively. For example, if switch A has
        /// allocations naming P2 and an internal resource, it yields only (A, P2). A switch with
        /// two allocations that both match yields two tuples. Allocations that match no external
        /// port yield nothing.
        /// </summary>
        private static IEnumerable<Tuple<Msvm_VirtualEthernetSwitch, Msvm_ExternalEthernetPort>> GetSwitchPorts(IVirtualizationManagementService service, Msvm_VirtualEthernetSwitch[] switches, Msvm_ExternalEthernetPort[] externalPorts)
        {
            foreach (var vswitch in switches)
            {
                var settings = service.GetAssociators<Msvm_VirtualEthernetSwitchSettingData>(vswitch.Path).First();
                var connections = service.GetAssociators<Msvm_EthernetPortAllocationSettingData>(settings.Path).Where(
                    p => p.HostResource != null && p.HostResource.Length != 0);

                foreach (var port in connections)
                {
                    var first = externalPorts.FirstOrDefault(p => port.HostResource.Contains(p.Path, StringComparer.OrdinalIgnoreCase));
                    if (first != null)
                    {
                        yield return new Tuple<Msvm_VirtualEthernetSwitch, Msvm_ExternalEthernetPort>(vswitch, first);
                    }
                }
            }
        }
    }
}
