/*
 * Brings every cluster resource that is not online back online, except virtual machine resources.
 * It reads the cluster on ComputerName and goes through the resources of all its groups. Errors
 * are logged and rethrown.
 */
using System;
using System.Linq;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class ClusterOnlineInstallResult : RemoteActionResult
    {
    }

    public class ClusterOnlineInstallAction : RemoteAction<ClusterOnlineInstallResult>
    {
        public override ClusterOnlineInstallResult Execute()
        {
            var result = base.Execute() ?? new ClusterOnlineInstallResult();
            try
            {
                var cluster = ClusterContext.Get(ComputerName, Credential);
                if (cluster == null)
                    throw new NullReferenceException();

                // Only resources that are not online are picked, taken from every group of the
                // cluster.
                var resources = cluster.Groups.SelectMany(g => g.Resources).Where(r => r.State != ClusterResuorceState.Online);
                foreach(var resource in resources)
                {
                    // Resources whose type name is "Virtual Machine" (any case) are skipped and
                    // stay offline. Every other offline resource is brought online one at a time,
                    // in group order.
                    if (resource.State != ClusterResuorceState.Online && !resource.Type.Name.Equals("Virtual Machine", StringComparison.OrdinalIgnoreCase))
                        ClusterContext.BringOnline(ComputerName, Credential, resource);
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            result.State = ResultState.Success;
            return result;
        }
    }
}
