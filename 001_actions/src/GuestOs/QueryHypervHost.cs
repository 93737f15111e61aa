/*
 * Connects to the virtualization provider on ComputerName and returns the host's fully qualified
 * name. If the Hyper-V namespace is absent it throws with a resource message, and errors are
 * logged and rethrown.
 */
using System;
using EvveVex.Integrations.Common.Management;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    using Common.Management;

    public class QueryHypervHostResult : ManagementActionResult
    {
        public string FullyQualifiedName { get; set; }
    }

    public class QueryHypervHost : ManagementAction<QueryHypervHostResult>
    {
        public override QueryHypervHostResult Execute()
        {
            QueryHypervHostResult result = base.Execute() ?? new QueryHypervHostResult();

            try
            {
                var service = VirtualizationManagementProxy.Connect(ComputerName, Credential);
                // Checking IsInstalled first turns an absent namespace into a clear error before
                // FullyQualifiedName is read.
                if(!service.IsInstalled)
                    throw new Exception(Properties.Resources.HypervNamespaceNotFound);

                result.FullyQualifiedName = service.FullyQualifiedName;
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
