/*
 * Returns selected resource allocation settings of one virtual machine. Validation requires a
 * non-blank VirtualMachineId and a non-null Resources array. Execute then walks from the machine
 * to its first settings object, then to that object's resource allocation settings. It keeps only
 * those whose InstanceId appears in Resources.
 */
namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    using Common;
    using Common.Management;
    using EvveVex.Integrations.Common.Management;
    using EvveVex.Integrations.Common.Management.root.virtualization.v2;
    using EvveVex.SmartDeployment.Common.Entity;
    using EvveVex.SmartDeployment.Common.Logging;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class QueryHypervVirtualMachineResourcesResult : ManagementActionResult
    {
        public IEnumerable<CIM_ResourceAllocationSettingData> Resources { get; set; }
    }

    public class QueryHypervVirtualMachineResources : ManagementAction<QueryHypervVirtualMachineResourcesResult>
    {
        public string VirtualMachineId { get; set; }

        /// <summary>
        /// InstanceId values to keep, matched case-insensitively; an empty array yields an empty
        /// result.
        /// </summary>
        public string[] Resources { get; set; }

        /// <summary>
        /// A missing parameter raises ActionParameterException, which is logged and rethrown rather
        /// than turning into a false return; otherwise the base result is returned.
        /// </summary>
        public override bool ValidateParameters()
        {
            bool ok = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(this.VirtualMachineId))
                    throw new ActionParameterException("Parameter: VirtualMachineId");
                if (this.Resources == null)
                    throw new ActionParameterException("Parameter: Resources");
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);
                throw;
            }

            return ok;
        }

        public override QueryHypervVirtualMachineResourcesResult Execute()
        {
            QueryHypervVirtualMachineResourcesResult result = base.Execute() ?? new QueryHypervVirtualMachineResourcesResult();

            try
            {
                var service = VirtualizationManagementProxy.Connect(ComputerName, Credential);
                // First throws if no machine has this Name; the id is escaped before it is
                // inserted into the quoted WQL filter.
                var virtualMachine = service.GetInstances<Msvm_ComputerSystem>(
                    $"Name=\"{ManagementService.EscapeParam(this.VirtualMachineId)}\"").First();
                var settings = service.GetAssociators<Msvm_VirtualSystemSettingData>(virtualMachine.Path).First();
                var resources = service.GetAssociators<CIM_ResourceAllocationSettingData>(settings.Path);

                // The filter is deferred and reads this.Resources when enumerated, so changing the
                // property afterwards changes the result.
                result.Resources = resources.Where(
                    r => this.Resources.Contains(r.InstanceId, StringComparer.OrdinalIgnoreCase));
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
