/*
 * Confirms that the cluster at ComputerName uses a disk witness and that this witness is the disk
 * named by ClusterDiskId. ValidateParameters accepts only ids that parse as a 64-bit integer or a
 * GUID. Execute checks the quorum type first and only then inspects the quorum resource. Errors
 * are logged and rethrown.
 */
using System;

using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;



namespace EvveVex.SmartDeployment.Actions.Validation
{
    public class ClusterWitnessDiskResult : RemotePrerequisiteResult
    { }

    public class ClusterWitnessDiskPrerequisite : RemotePrerequisite<ClusterWitnessDiskResult>
    {
        #region Properties

        public string ClusterDiskId { get; set; }

        #endregion

        #region Overrides of Action

        public override bool ValidateParameters()
        {
            bool result = base.ValidateParameters();

            try
            {
                // Either form passes. A null or empty id fails both parses and throws.
                if (!Int64.TryParse(ClusterDiskId, out var _)&&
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

        public override ClusterWitnessDiskResult Execute()
        {
            ClusterWitnessDiskResult result = base.Execute() ?? new ClusterWitnessDiskResult();

            try
            {
                var cluster =
                    ClusterContext.Get(ComputerName, Credential);

                if (cluster != null)
                {
                    // Only the NodeAndDiskMajority quorum type is examined; with any other type
                    // the result keeps its prior state.
                    if (cluster.QuorumType == QuorumType.NodeAndDiskMajority)
                    {
                        // The direct cast throws InvalidCastException if the quorum resource is
                        // not a ClusterDisk. That exception is logged and rethrown by the catch
                        // below.
                        var disk = (ClusterDisk)cluster.QuorumResource;

                        // This is a case-insensitive text comparison, so the witness Id and
                        // ClusterDiskId must be written in the same form.
                        if (disk.Id.Equals(ClusterDiskId, StringComparison.OrdinalIgnoreCase))
                        {
                            result.State = ResultState.Success;
                        }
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
