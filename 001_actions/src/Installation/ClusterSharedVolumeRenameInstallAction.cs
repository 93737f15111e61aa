/*
 * Renames a cluster shared volume by moving its folder through an administrative share on the
 * target computer. ValidateParameters requires a disk id that parses as a long or a GUID and a
 * non-blank new name. Execute finds the cluster for ComputerName, picks the volume's shared-volume
 * partition, and moves its directory to a sibling folder with the new name.
 */
using System;
using System.IO;
using System.Linq;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class ClusterSharedVolumeRenameInstallResult : RemoteActionResult
    {
    }


    public class ClusterSharedVolumeRenameInstallAction : RemoteAction<ClusterSharedVolumeRenameInstallResult>
    {
        /// <summary>
        /// The disk ID. This could be an integer or a GUIDString. 
        /// </summary>
        public string ClusterDiskId { get; set; }
        public string Name { get; set; }
        #region ActionBase Members

        public override bool ValidateParameters()
        {
            var basicCheck = base.ValidateParameters();

            try
            {
                long dummyLong;
                Guid dummyGUID;
                // For example, "17" passes the long parse and a GUID string passes the Guid parse,
                // while "disk1" fails both.
                if (!long.TryParse(this.ClusterDiskId, out dummyLong) && !Guid.TryParse(this.ClusterDiskId, out dummyGUID))
                {
                    throw new ActionParameterException("Parameter: ClusterDiskId");
                }

                if (string.IsNullOrWhiteSpace(Name))
                {
                    throw new ActionParameterException("Parameter: Name");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                // Failures are logged and rethrown rather than returned as false.
                throw;
            }

            return basicCheck;
        }

        public override ClusterSharedVolumeRenameInstallResult Execute()
        {
            ClusterSharedVolumeRenameInstallResult result = base.Execute() ?? new ClusterSharedVolumeRenameInstallResult();

            try
            {
                Cluster cluster = ClusterContext.Get(this.ComputerName, this.Credential, false);
                if (cluster == null)
                {
                    throw new NullReferenceException();
                }

                // Disk ids are compared ignoring case; First throws if no volume matches or none
                // of its partitions is a ClusterSharedVolume.
                ClusterSharedVolume csv = cluster.SharedVolumes.First(d => d.Id.Equals(this.ClusterDiskId, StringComparison.OrdinalIgnoreCase)).Partitions.OfType<ClusterSharedVolume>().First();
                // A name like "C:\ClusterStorage\Volume1" on NODE1 becomes
                // \\NODE1\C$\ClusterStorage\Volume1.
                string sharedVolumePath = $"\\\\{ComputerName}\\{csv.Name.Replace(':', '$')}";
                // The target keeps the same parent, giving \\NODE1\C$\ClusterStorage\ followed by
                // Name.
                Directory.Move(sharedVolumePath, Path.Combine(Directory.GetParent(sharedVolumePath).FullName, Name));
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            // Succeeded is set only when no exception was thrown.
            result.State = ResultState.Succeeded;

            return result;
        }

        #endregion ActionBase Members
    }
}
