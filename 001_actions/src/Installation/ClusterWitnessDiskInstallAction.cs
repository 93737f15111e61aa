/*
 * Makes a chosen cluster disk the quorum witness by switching the cluster to node-and-disk
 * majority on that disk. ValidateParameters accepts ClusterDiskId only when it parses as a long or
 * a Guid. Execute reads the cluster through ClusterContext and does nothing when the quorum is
 * already node-and-disk majority on that disk. Otherwise it finds the group holding the disk,
 * requires it to be a storage group, and passes the disk to ClusterContext.SetMajorityQuorum. Both
 * methods log and rethrow any exception, so Completed is set only when nothing was thrown.
 */
namespace EvveVex.SmartDeployment.Actions.Installation
{
    using EvveVex.SmartDeployment.Common.Entity;
    using EvveVex.SmartDeployment.Common.Logging;
    using System;
    using System.Linq;

    /// <summary>
    /// Encapsulates the specification for promoting a disk to be a 'virtual' Quorum disk (i.e. witness).
    /// </summary>
    public class ClusterWitnessDiskInstallAction
        : RemoteAction<ClusterWitnessDiskInstallResult>
    {
        public string ClusterDiskId
        {
            get; set;
        }

        #region Overridden Methods 

        /// <summary>
        /// Validates the current instance.
        /// </summary>
        public override bool ValidateParameters()
        {
            var valid = base.ValidateParameters();
            try
            {
                long diskId;
                Guid objectId;

                // The value is rejected only when both parses fail. For example, "42" passes as a
                // long and a Guid string passes as a Guid, while null or empty text fails both and
                // throws.
                if (!long.TryParse(this.ClusterDiskId, out diskId) && !Guid.TryParse(this.ClusterDiskId, out objectId))
                {
                    throw new Common.ActionParameterException("Parameter: ClusterDiskId");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            return valid;
        }

        /// <summary>
        /// Executes the current instance.
        /// </summary>
        public override ClusterWitnessDiskInstallResult Execute()
        {
            ClusterWitnessDiskInstallResult result = base.Execute() ?? new ClusterWitnessDiskInstallResult();

            try
            {
                Cluster cluster = ClusterContext.Get(ComputerName, Credential, false);
                if (cluster == null)
                {
                    throw new System.NullReferenceException();
                }

                // Because of the short-circuit, the quorum resource is cast to ClusterDisk only
                // when the quorum type is NodeAndDiskMajority. Its Id is matched against
                // ClusterDiskId ignoring case.
                if (cluster.QuorumType != QuorumType.NodeAndDiskMajority || !((ClusterDisk)cluster.QuorumResource).Id.Equals(ClusterDiskId, StringComparison.OrdinalIgnoreCase))
                {
                    // First throws InvalidOperationException when no group holds a disk with this
                    // id, and the catch below logs and rethrows it.
                    ClusterGroup group = cluster.Groups.First(g => g.Resources.OfType<ClusterDisk>().Any(d => d.Id.Equals(ClusterDiskId, StringComparison.OrdinalIgnoreCase)));
                    if (group.Type != ClusterGroupType.Storage)
                    {
                        throw new Common.DeploymentException(string.Format(Properties.Resources.InvalidClusterGroupTypeException, group.Name));
                    }

                    // Takes the disk itself from the group found above, using the same
                    // case-insensitive id match.
                    ClusterDisk clusterDisk = group.Resources.OfType<ClusterDisk>().First(d => d.Id.Equals(ClusterDiskId, StringComparison.OrdinalIgnoreCase));
                    ClusterContext.SetMajorityQuorum(ComputerName, Credential, clusterDisk);
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            result.State = ResultState.Completed;
            return result;
        }
        #endregion
    }
}
