/*
 * Moves a cluster disk out of its storage group into the named cluster role (group).
 * ValidateParameters requires a numeric or GUID disk id and a non-blank role name. Execute finds
 * the group that holds the disk and checks that it is a storage group. It then finds the target
 * role by name and moves the disk there. Any failure is logged and rethrown.
 */
using System;
using System.Linq;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class ClusterRoleDiskInstallResult : RemoteActionResult
    {
     
    }
    public class ClusterRoleDiskInstallAction : RemoteAction<ClusterRoleDiskInstallResult>
    {


        public string ClusterDiskId { get; set; }
        public string ClusterRoleName { get; set; }

        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();

            try
            {
                long id; Guid guid;
                // "42" or a GUID passes; null, empty or any other text throws.
                if (!long.TryParse(ClusterDiskId, out id) && !Guid.TryParse(ClusterDiskId, out guid))
                    throw new ActionParameterException("Parameter: ClusterDiskId");

                if (string.IsNullOrWhiteSpace(ClusterRoleName))
                    throw new ActionParameterException("Parameter: ClusterRoleName");
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        public override ClusterRoleDiskInstallResult Execute()
        {
            var result = base.Execute() ?? new ClusterRoleDiskInstallResult();
            try
            {
                var cluster = ClusterContext.Get(ComputerName, Credential);
                if (cluster == null)
                    throw new NullReferenceException();

                // First throws when no group holds the disk, so an unknown id fails here rather
                // than returning null.
                var availableGroup = cluster.Groups.First(g => g.Resources.OfType<ClusterDisk>().Any(d => d.Id.Equals(ClusterDiskId, StringComparison.OrdinalIgnoreCase)));
                if (availableGroup.Type != ClusterGroupType.Storage)
                    throw new DeploymentException(string.Format(Resources.InvalidClusterGroupTypeException, availableGroup.Name));

                // The role is matched by group name, ignoring case. A missing role raises a
                // NullReferenceException.
                var clusterGroup = cluster.Groups.FirstOrDefault(g => g.Name.Equals(ClusterRoleName, StringComparison.OrdinalIgnoreCase));
                if (clusterGroup == null)
                    throw new NullReferenceException();

                // The disk object is taken again from the storage group so that the exact resource
                // instance is passed to the move.
                var clusterDisk = availableGroup.Resources.OfType<ClusterDisk>().First(d => d.Id.Equals(ClusterDiskId, StringComparison.OrdinalIgnoreCase));
                ClusterContext.MoveToNewGroup(ComputerName, Credential, clusterDisk, clusterGroup);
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
