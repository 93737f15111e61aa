/*
 * Turns on cluster shared volumes for the cluster on ComputerName when they are off, logging and
 * rethrowing any failure.
 */
using System;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// Adds no members of its own to RemoteActionResult.
    /// </summary>
    public class ClusterEnableSharedVolumesInstallResult : RemoteActionResult
    {
    }
    public class ClusterEnableSharedVolumesInstallAction : RemoteAction<ClusterEnableSharedVolumesInstallResult>
    {

        public override ClusterEnableSharedVolumesInstallResult Execute()
        {
            var result = base.Execute() ?? new ClusterEnableSharedVolumesInstallResult();
            try
            {
                var cluster = ClusterContext.Get(ComputerName, Credential);
                if (cluster == null)
                    throw new NullReferenceException();
                // An already enabled cluster is left as it is, so a repeated run only reads the
                // cluster state.
                if (!cluster.IsSharedVolumesEnabled)
                    ClusterContext.EnableSharedVolumes(ComputerName, Credential, true);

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
