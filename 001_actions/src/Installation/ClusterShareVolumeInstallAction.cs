/*
 * Adds a cluster disk, given by numeric or GUID id, to the cluster shared volumes. If a shared
 * volume with that id already exists, nothing changes. Otherwise the disk is found among the
 * groups' disks and must sit in a storage group before it is added. Any failure is logged and
 * rethrown.
 */
using System;
using System.Linq;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class ClusterSharedVolumeInstallResult : RemoteActionResult
    {
    }

    public class ClusterSharedVolumeInstallAction :  RemoteAction<ClusterSharedVolumeInstallResult>
    {
 
        public string ClusterDiskId { get; set; }

        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();

            try
            {
                long id; Guid guid;
                // Accepts "42" or a GUID; null or other text throws.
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

        public override ClusterSharedVolumeInstallResult Execute()
        {
            var result = base.Execute() ?? new ClusterSharedVolumeInstallResult();
            try
            {
                var cluster = ClusterContext.Get(ComputerName, Credential);
                if (cluster == null)
                    throw new NullReferenceException();

                // An id already present among the shared volumes (case-insensitive) makes the
                // action a no-op that still reports success.
                var disk = cluster.SharedVolumes.FirstOrDefault(d => d.Id.Equals(ClusterDiskId, StringComparison.OrdinalIgnoreCase));
                if (disk == null)
                {
                    // First throws if no group lists the disk, so an unknown id fails here.
                    var group = cluster.Groups.First(g => g.Disks.Any(d => d.Id.Equals(ClusterDiskId, StringComparison.OrdinalIgnoreCase)));
                    var clusterDisk = group.Disks.First(d => d.Id.Equals(ClusterDiskId, StringComparison.OrdinalIgnoreCase));
                    // Only a disk in a storage group may become a shared volume; other group types
                    // raise a DeploymentException naming the group.
                    if(group.Type != ClusterGroupType.Storage)
                        throw new DeploymentException(string.Format(Resources.InvalidClusterGroupTypeException, group.Name));

                    ClusterContext.AddToSharedVolumes(ComputerName, Credential, clusterDisk);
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
