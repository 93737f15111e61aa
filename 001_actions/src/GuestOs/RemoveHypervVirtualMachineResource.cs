/*
 * Removes resources from a Hyper-V virtual machine through the virtualization management service
 * connected with ComputerName and Credential. ValidateParameters rejects a blank VirtualMachineId
 * or a null Resources array. Execute resolves each string in Resources to a resource object, then
 * removes them all in one call by their paths.
 */
using System;
using System.Linq;
using EvveVex.Integrations.Common.Management.root.virtualization.v2;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    public class RemoveHypervVirtualMachineResourceResult : ManagementActionResult
    {

    }

    public class RemoveHypervVirtualMachineResource : ManagementAction<RemoveHypervVirtualMachineResourceResult>
    {
        public string VirtualMachineId { get; set; }
        public string[] Resources { get; set; }

        public override bool ValidateParameters()
        {
            // The base check runs first and its result is returned unchanged. The checks below can
            // only throw, after logging the exception.
            var baseResult = base.ValidateParameters();
            try
            {
                if (string.IsNullOrWhiteSpace(VirtualMachineId))
                {
                    throw new ActionParameterException("Parameter: VirtualMachineId");
                }

                if (Resources == null)
                {
                    throw new ActionParameterException("Parameter: Resources");
                }
            }
            catch (Exception e)
            {
                DeploymentLog.Write(e);
                throw;
            }
            return baseResult;
        }

        public override RemoveHypervVirtualMachineResourceResult Execute()
        {
            var result = base.Execute() ?? new RemoveHypervVirtualMachineResourceResult();
            try
            {
                var service = VirtualizationManagementProxy.Connect(ComputerName, Credential);
                // Select is lazy: the lookups run when ToArray below enumerates them, before
                // RemoveVirtualMachineResource is called. A failing lookup therefore throws before
                // anything is removed.
                var resourcesToRemove = Resources.Select(r => service.GetVirtualMachineResource(r));

                service.RemoveVirtualMachineResource(resourcesToRemove.Select(r => r.Path).ToArray());
            }
            catch (Exception e)
            {
                DeploymentLog.Write(e);
                throw;
            }
            // Reached only if the lookups and the removal returned without throwing. Every
            // exception is logged and rethrown instead of producing a failed result.
            result.State = ResultState.Success;
            return result;

        }
    }
}
