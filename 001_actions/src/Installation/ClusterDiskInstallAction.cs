/*
 * Makes sure a cluster disk, given by its numeric or GUID id, belongs to the cluster on
 * ComputerName. Execute looks through the cluster's groups for one holding a disk resource with
 * that id. If no group has it, the disk is added to the cluster. If the disk sits in a group that
 * is not a storage group, Execute throws. Every failure is logged and rethrown.
 */
using System;
using System.Linq;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class ClusterDiskInstallAction : RemoteAction<ClusterDiskInstallResult>
    {
        public string ClusterDiskId { get; set; }

        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();

            try
            {
                long id; Guid guid;
                // The id must parse as a 64-bit integer or as a GUID: "42" passes, "disk1" throws,
                // and null or empty fails both parses and also throws.
                if (!long.TryParse(ClusterDiskId, out id) && !Guid.TryParse(ClusterDiskId, out guid))
                    throw new ActionParameterException("Parameter: ClusterDiskId");
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        public override ClusterDiskInstallResult Execute()
        {
            // The base result may be null, so a fresh result stands in for it.
            var result = base.Execute() ?? new ClusterDiskInstallResult();
            try
            {
                var cluster = ClusterContext.Get(ComputerName, Credential);
                if (cluster == null)
                    throw new NullReferenceException();

                // Disk ids are compared case-insensitively, and the first group holding a match is
                // used.
                var group = cluster.Groups.FirstOrDefault(g => g.Resources.OfType<ClusterDisk>().Any(d => d.Id.Equals(ClusterDiskId, StringComparison.OrdinalIgnoreCase)));
                if (group == null)
                {
                    // Only the disk id is filled in; the other fields are empty or zero and the
                    // node list is empty.
                    ClusterContext.AddToCluster(ComputerName, Credential, new ClusterAvailableDisk("", ClusterDiskId, "", 0,
                        new ClusterNode[] {}));
                }
                else if (group.Type != ClusterGroupType.Storage)
                    throw new DeploymentException(string.Format(Resources.InvalidClusterGroupTypeException, group.Name));
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            // Success is set only when no exception escaped the try block.
            result.State = ResultState.Success;
            return result;
        }
    }
}
