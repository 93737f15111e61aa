/*
 * Turns off a Hyper-V virtual machine by requesting the Disabled state through the virtualization
 * management service. ValidateParameters rejects a blank VirtualMachineId. Execute connects with
 * ComputerName and Credential, looks the machine up by Name and asks for the change.
 */
using System;
using System.Linq;
using EvveVex.Integrations.Common.Management;
using EvveVex.Integrations.Common.Management.root.virtualization.v2;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    public class TurnOffHypervVirtualMachineResult : ManagementActionResult
    {

    }


    public class TurnOffHypervVirtualMachine : ManagementAction<TurnOffHypervVirtualMachineResult>
    {
        public string VirtualMachineId { get; set; }

        public override bool ValidateParameters()
        {
            var baseResult = base.ValidateParameters();
            try
            {
                if (string.IsNullOrWhiteSpace(VirtualMachineId))
                {
                    throw new ActionParameterException("Parameter: VirtualMachineId");
                }
            }
            catch (Exception e)
            {
                DeploymentLog.Write(e);
                throw;
            }
            return baseResult;
        }

        public override TurnOffHypervVirtualMachineResult Execute()
        {
            var result = base.Execute() ?? new TurnOffHypervVirtualMachineResult();
            try
            {
                var virtualizationManagementService = VirtualizationManagementProxy.Connect(ComputerName,Credential);
                // Matching is on the Name property with the id escaped for the filter. First
                // throws if no machine has that Name, and the catch logs and rethrows it.
                var virtualMachine = virtualizationManagementService.GetInstances<Msvm_ComputerSystem>($"Name=\"{ManagementService.EscapeParam(VirtualMachineId)}\"").First();
                virtualizationManagementService.RequestElementStateChange(virtualMachine, ElementRequestedState.Disabled);
            }
            catch (Exception e)
            {
                DeploymentLog.Write(e);
                throw;
            }
            // Success only records that the Disabled request returned without an exception. The
            // machine's resulting state is not read back.
            result.State = ResultState.Success;
            return result;

        }
    }
}
