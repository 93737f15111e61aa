/*
 * Hard-resets a single Hyper-V virtual machine identified by VirtualMachineId. ValidateParameters
 * rejects a blank id. Execute looks up the machine by Name and requests the Reset element state
 * through the virtualization provider. Errors in both steps are logged and rethrown.
 */
namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    using Common;
    using Common.Management;
    using EvveVex.SmartDeployment.Common.Entity;
    using EvveVex.SmartDeployment.Common.Logging;
    using System;
    using System.Linq;
    using EvveVex.Integrations.Common.Management;
    using EvveVex.Integrations.Common.Management.root.virtualization.v2;
    using System.Management;
    public class ResetHypervVirtualMachineResult : ManagementActionResult
    {
    }

    public class ResetHypervVirtualMachine : ManagementAction<ResetHypervVirtualMachineResult>
    {
        /// <summary>
        /// Matched against Msvm_ComputerSystem Name, so it must be that value for the machine, not
        /// a display name.
        /// </summary>
        public string VirtualMachineId { get; set; }

        /// <summary>
        /// A blank or whitespace id throws ActionParameterException, which is logged and rethrown;
        /// otherwise the base validation result is returned unchanged.
        /// </summary>
        public override bool ValidateParameters()
        {
            bool ok = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(this.VirtualMachineId))
                    throw new ActionParameterException("Parameter: VirtualMachineId");
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);
                throw;
            }

            return ok;
        }
        public override ResetHypervVirtualMachineResult Execute()
        {
            ResetHypervVirtualMachineResult result = base.Execute() ?? new ResetHypervVirtualMachineResult();

            try
            {
                var service = VirtualizationManagementProxy.Connect(ComputerName, Credential);
                var virtualMachine = service.GetInstances<Msvm_ComputerSystem>(
                    $"Name=\"{ManagementService.EscapeParam(this.VirtualMachineId)}\"").First();

                // The request goes through the service's state-change call; success here means the
                // call returned without throwing. A missing machine throws earlier, at First.
                service.RequestElementStateChange(virtualMachine, ElementRequestedState.Reset);
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);
                throw;
            }

            result.State = ResultState.Success;
            return result;
        }
    }
}
