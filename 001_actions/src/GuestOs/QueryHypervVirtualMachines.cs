/*
 * Lists the computer systems known to the Hyper-V provider on ComputerName, leaving out the host
 * itself. Errors are logged and rethrown, and State becomes Success only after the query
 * completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveVex.Integrations.Common.Management;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    using Common.Management;
    using EvveVex.Integrations.Common.Management.root.Microsoft.Windows.Storage;
    using EvveVex.Integrations.Common.Management.root.virtualization.v2;

    public class QueryHypervVirtualMachinesResult : ManagementActionResult
    {
        public IEnumerable<Msvm_ComputerSystem> VirtualMachines { get; set; }
    }

    public class QueryHypervVirtualMachines : ManagementAction<QueryHypervVirtualMachinesResult>
    {
        public override QueryHypervVirtualMachinesResult Execute()
        {
            QueryHypervVirtualMachinesResult result = base.Execute() ?? new QueryHypervVirtualMachinesResult();

            try
            {
                var service = VirtualizationManagementProxy.Connect(ComputerName, Credential);

                // First throws if no management service instance exists; SystemName identifies the
                // host record to exclude.
                var systemName = service.GetInstances<Msvm_VirtualSystemManagementService>().First().SystemName;
                // Escaping keeps a quote in the host name from breaking the WQL condition. Every
                // instance whose Name differs from SystemName is kept.
                var virtualMachines = service.GetInstances<Msvm_ComputerSystem>(
                    $"Name != \"{ManagementService.EscapeParam(systemName)}\"");

                result.VirtualMachines = virtualMachines;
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
