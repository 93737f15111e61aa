/*
 * Connects an existing Ethernet port of a Hyper-V virtual machine to a virtual switch and returns
 * the id of the new connection. ValidateParameters requires non-blank virtual machine, port and
 * switch ids. Execute resolves the port, such as one added by AddHypervEthernetPort, and finds the
 * switch whose Name matches VirtualSwitchId. It then builds a default Ethernet connection object
 * whose Parent is the port and whose HostResource is the switch, and adds that object to the
 * virtual machine. The returned ConnectionId is what AddHypervBandwidthPortFeature takes to add a
 * bandwidth feature to the connection.
 */
using EvveVex.Integrations.Common.Management.root.virtualization.v2;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;
using System;
using System.Linq;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    /// <summary>
    /// Connect ethernet port of hyper-v Vm to virtual switch
    /// </summary>
    public class ConnectHypervEthernetPort : ManagementAction<ConnectHypervEthernetPortResult>
    {
        /// <summary>
        /// Id of virtual machine
        /// </summary>
        public string VirtualMachineId { get; set; }

        /// <summary>
        /// Id of ethernet port
        /// </summary>
        public string PortId { get; set; }

        /// <summary>
        /// Id of virtual switch
        /// </summary>
        public string VirtualSwitchId { get; set; }

        /// <summary>
        /// Validate action input parameters
        /// </summary>
        public override bool ValidateParameters()
        {
            // The base result is what gets returned; the local checks report a blank id by
            // throwing ActionParameterException.
            bool valid = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(this.VirtualMachineId))
                {
                    throw new ActionParameterException("Parameter: VirtualMachineId");
                }

                if (string.IsNullOrWhiteSpace(this.PortId))
                {
                    throw new ActionParameterException("Parameter: PortId");
                }

                if (string.IsNullOrWhiteSpace(this.VirtualSwitchId))
                {
                    throw new ActionParameterException("Parameter: VirtualSwitchId");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return valid;
        }

        /// <summary>
        /// Execute action and return result
        /// </summary>
        public override ConnectHypervEthernetPortResult Execute()
        {
            ConnectHypervEthernetPortResult result = base.Execute() ?? new ConnectHypervEthernetPortResult();

            try
            {
                var vm_mgmt = VirtualizationManagementProxy.Connect(this.ComputerName, this.Credential);

                // The port's Path becomes the connection's Parent, tying the connection to that
                // port.
                CIM_ResourceAllocationSettingData ethernet_port = vm_mgmt.GetVirtualMachineResource(this.PortId);

                // The switch id is escaped through the management service helper before it goes
                // inside the double quotes of the Name filter below.
                var eswtich_id = EvveVex.Integrations.Common.Management.ManagementService.EscapeParam(this.VirtualSwitchId);
                // If no switch has that Name, First throws InvalidOperationException, which is
                // logged and rethrown. If several switches match, the first one returned is used.
                Msvm_VirtualEthernetSwitch eth = vm_mgmt.GetInstances<Msvm_VirtualEthernetSwitch>($"Name=\"{eswtich_id}\"").First();

                Msvm_EthernetPortAllocationSettingData port_settings = vm_mgmt.GetDefaultObjectFromPool<Msvm_EthernetPortAllocationSettingData>("Microsoft:Hyper-V:Ethernet Connection");
                port_settings.Parent = ethernet_port.Path;
                // Setting HostResource to the switch's path is what links the port to that switch.
                port_settings.HostResource = new string[] { eth.Path };

                var results = vm_mgmt.AddVirtualMachineResource(this.VirtualMachineId, new CIM_ResourceAllocationSettingData[] { port_settings });
                // The connection's instance id is taken from the single added resource; First
                // throws if none comes back.
                result.ConnectionId = results.First().InstanceId;
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            // Completed is set only after the connection has been added and its id read.
            result.State = ResultState.Completed;
            return result;
        }
    }
}
