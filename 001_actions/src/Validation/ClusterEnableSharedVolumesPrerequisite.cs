/*
 * Checks whether the cluster reached through ComputerName and Credential has shared volumes
 * enabled. Execute starts from the base result, or a new one when the base returns null. It sets
 * Success only when a cluster is returned and reports the feature on. Otherwise the state stays as
 * the base left it. Exceptions are logged and rethrown.
 */
using System;

using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;



namespace EvveVex.SmartDeployment.Actions.Validation
{
    public class ClusterEnableSharedVolumesResult : RemotePrerequisiteResult
    { }

    public class ClusterEnableSharedVolumesPrerequisite : RemotePrerequisite<ClusterEnableSharedVolumesResult>
    {
        #region Implementation of IAction<out ClusterEnableSharedVolumesResult>

        public override ClusterEnableSharedVolumesResult Execute()
        {
            ClusterEnableSharedVolumesResult result = base.Execute() ?? new ClusterEnableSharedVolumesResult();

            try
            {
                var cluster =
                    ClusterContext.Get(ComputerName, Credential);

                if (cluster != null && cluster.IsSharedVolumesEnabled)
                {
                    result.State = ResultState.Success;
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);

                throw;
            }

            return result;
        }

        #endregion
    }
}
