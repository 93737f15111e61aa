/*
 * Starts a Hyper-V virtual machine by requesting the Enabled state through the virtualization
 * management service. ValidateParameters rejects a blank VirtualMachineId. Execute connects with
 * ComputerName and Credential, finds the machine whose Name equals that id and requests the state
 * change.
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
    public class StartHypervVirtualMachineResult : ManagementActionResult
    {

    }

    public class StartHypervVirtualMachine : ManagementAction<StartHypervVirtualMachineResult>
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

        public override StartHypervVirtualMachineResult Execute()
        {
            var result = base.Execute() ?? new StartHypervVirtualMachineResult();
            try
            {
                var virtualizationManagementService = VirtualizationManagementProxy.Connect(ComputerName,Credential);
                // The id must match the machine's Name property and is escaped before going into
                // the filter. First throws when nothing matches, and that exception is logged and
                // rethrown.
                var virtualMachine = virtualizationManagementService.GetInstances<Msvm_ComputerSystem>($"Name=\"{ManagementService.EscapeParam(VirtualMachineId)}\"").First();
                virtualizationManagementService.RequestElementStateChange(virtualMachine, ElementRequestedState.Enabled);
            }
            catch (Exception e)
            {
                DeploymentLog.Write(e);
                throw;
            }
            // Success means the state-change request returned without throwing. Whether the
            // machine has actually finished starting is not checked here.
            result.State = ResultState.Success;
            return result;

        }
    }
}
