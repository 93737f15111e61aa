/*
 * Adds a synthetic Ethernet port with a given display name to a Hyper-V virtual machine and
 * returns the new port's instance id. ValidateParameters rejects a blank VirtualMachineId or
 * DisplayName. Execute connects to the host, takes a default synthetic Ethernet port object from
 * the resource pool, sets its name and adds it to the virtual machine. The returned PortId is the
 * kind of id ConnectHypervEthernetPort resolves to link a port to a virtual switch.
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
    /// Add ethernet port to hyper-v VM
    /// </summary>
    public class AddHypervEthernetPort : ManagementAction<AddHypervEthernetPortResult>
    {
        /// <summary>
        /// Id of virtual machine
        /// </summary>
        public string VirtualMachineId { get; set; }

        /// <summary>
        /// Display name of ethernet port
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Validate action input parameters
        /// </summary>
        public override bool ValidateParameters()
        {
            // Only the base result is returned; a blank id or name throws
            // ActionParameterException, which is logged and rethrown.
            bool valid = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(this.VirtualMachineId))
                {
                    throw new ActionParameterException("Parameter: VirtualMachineId");
                }

                if (string.IsNullOrWhiteSpace(this.DisplayName))
                {
                    throw new ActionParameterException("Parameter: DisplayName");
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
        public override AddHypervEthernetPortResult Execute()
        {
            AddHypervEthernetPortResult result = base.Execute() ?? new AddHypervEthernetPortResult();

            try
            {
                var vm_mgmt = VirtualizationManagementProxy.Connect(this.ComputerName, this.Credential);

                // The subtype string selects the synthetic Ethernet port pool, and the object that
                // comes back carries that pool's default settings.
                Msvm_SyntheticEthernetPortSettingData ethernet_port = vm_mgmt.GetDefaultObjectFromPool<Msvm_SyntheticEthernetPortSettingData>("Microsoft:Hyper-V:Synthetic Ethernet Port");
                // ElementName carries the display name that was checked for blankness during
                // validation.
                ethernet_port.ElementName = this.DisplayName;

                var results = vm_mgmt.AddVirtualMachineResource(this.VirtualMachineId, new CIM_ResourceAllocationSettingData[] { ethernet_port });
                // The id of the single added port comes from the first returned resource; First
                // throws if nothing is returned.
                result.PortId = results.First().InstanceId;
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            // Completed is reached only if the port was added and its id was read without an
            // exception.
            result.State = ResultState.Completed;
            return result;
        }
    }
}
