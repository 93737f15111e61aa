/*
 * Confirms that the cluster on ComputerName exposes a shared volume whose Id equals ClusterDiskId.
 * ValidateParameters rejects ids that are neither numbers nor GUIDs. Execute then looks the id up
 * in the cluster's shared volumes. Success is set only on a match, and errors are logged and
 * rethrown.
 */
using System;
using System.Linq;

using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;



namespace EvveVex.SmartDeployment.Actions.Validation
{
    public class ClusterSharedVolumeResult : RemotePrerequisiteResult
    { }

    public class ClusterSharedVolumePrerequisite : RemotePrerequisite<ClusterSharedVolumeResult>
    {
        #region Overrides of RemotePrerequisite<ClusterSharedVolumeResult>

        public string ClusterDiskId { get; set; }

        public override bool ValidateParameters()
        {
            bool result = base.ValidateParameters();

            try
            {
                // The id must parse as a 64-bit integer or as a GUID. For example, "42" or a GUID
                // string passes, while "disk1", an empty string or null reaches the throw.
                if (!Int64.TryParse(ClusterDiskId, out var _) &&
                    !Guid.TryParse(ClusterDiskId, out var _))
                {
                    throw new ActionParameterException("Parameter: ClusterDiskId");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);

                throw;
            }

            return result;
        }

        public override ClusterSharedVolumeResult Execute()
        {
            ClusterSharedVolumeResult result = base.Execute() ?? new ClusterSharedVolumeResult();

            try
            {
                var cluster =
                    ClusterContext.Get(ComputerName, Credential);

                if (cluster != null)
                {
                    // Parsing only gates the input; the lookup compares the raw text. The stored
                    // Id must therefore be written in the same form as ClusterDiskId, differing at
                    // most in letter case.
                    var csv =
                        cluster.SharedVolumes.FirstOrDefault(d => d.Id.Equals(ClusterDiskId, StringComparison.OrdinalIgnoreCase));

                    if (csv != null)
                    {
                        result.State = ResultState.Success;
                    }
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
