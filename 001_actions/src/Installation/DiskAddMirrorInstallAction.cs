using System;
using System.Linq;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Management;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class DiskAddMirrorResult : ExecutiveActionResult
    {
        public string DiskId { get; set; }

        public string DiskName { get; set; }

        public string[] PossibleOwners { get; set; }
    }

    /// <summary>
    /// This action is to add a mirror target disk to an existing disk.
    /// </summary>
    public class DiskAddMirrorInstallAction : ExecutiveAction<DiskAddMirrorResult>
    {
        public DiskAddMirrorInstallAction()
        {
            // Identification defaults to DiskId. Set IdentifyById to false to look the disk up by
            // Name instead.
            IdentifyById = true;
        }

        #region String Members

        /// <summary>
        /// Gets or sets the name of the disk.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the disk identifier to which a mirror target to be added.
        /// </summary>
        public string DiskId { get; set; }

        /// <summary>
        /// Gets or sets the server identifier.
        /// </summary>
        public string ServerId { get; set; }

        /// <summary>
        /// Gets or sets the name of the server.
        /// </summary>
        public string ServerName { get; set; }

        #endregion String Members

        #region Boolean Members

        /// <summary>
        /// Gets or sets a value indicating whether this disk is to be identified by its Id.
        /// </summary>
        public bool IdentifyById { get; set; }

        #endregion Boolean Members

        #region Action Members

        public override bool ValidateParameters()
        {
            var basicCheck = base.ValidateParameters();

            try
            {
                // Either ServerId or ServerName is enough. When both are set, Execute uses
                // ServerId.
                if (string.IsNullOrWhiteSpace(ServerId) && string.IsNullOrWhiteSpace(ServerName))
                {
                    throw new ActionParameterException("Parameters: ServerId, ServerName");
                }

                if (IdentifyById)
                {
                    if (string.IsNullOrWhiteSpace(DiskId))
                    {
                        throw new ActionParameterException("Parameter: DiskId");
                    }
                }
                else if (string.IsNullOrWhiteSpace(Name) || (!string.IsNullOrWhiteSpace(Name) && Name.Length > 44))
                {
                    throw new ActionParameterException("Parameter: Name");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return basicCheck;
        }

        public override DiskAddMirrorResult Execute()
        {
            var result = base.Execute() ?? new DiskAddMirrorResult();

            try
            {
                var agent = ServiceProxy.Connect(this.ComputerName, this.Credential);


                var storageProxy = agent.StorageProxy;

                // First throws if no group is flagged OurGroup. Only servers in that group are
                // candidates for the target and for PossibleOwners.
                var ourGroup = storageProxy.GetServerGroups().First(g => g.OurGroup);

                var allEvveVexs = storageProxy.GetServers().Where(s => s.GroupId.Equals(ourGroup.Id)).ToArray();

                // Both lookups ignore case. First throws if the server is not in our group.
                var server = string.IsNullOrWhiteSpace(this.ServerId) ?
                    allEvveVexs.First(s => s.HostName.Equals(this.ServerName, StringComparison.OrdinalIgnoreCase)) : allEvveVexs.First(s => s.Id.Equals(this.ServerId, StringComparison.OrdinalIgnoreCase));

                var disks = agent.StorageProxy.GetVirtualDisks();

                // FirstOrDefault is used so that a missing disk surfaces as DiskNotFoundException
                // rather than InvalidOperationException.
                var disk = this.IdentifyById ? disks.FirstOrDefault(d => d.Id.Equals(this.DiskId, StringComparison.OrdinalIgnoreCase)) : disks.FirstOrDefault(d => d.Alias.Equals(this.Name, StringComparison.OrdinalIgnoreCase));
                if (disk == null)
                {
                    throw new DeploymentException(string.Format(Resources.DiskNotFoundException, this.IdentifyById ? this.DiskId : this.Name));
                }

                // Only pools owned by the chosen server are considered, so the mirror target is
                // created on that server.
                var pools = agent.StorageProxy.GetDiskPools().Where(p => p.ServerId.Equals(server.Id)).ToArray();

                if (pools.Length == 0)
                {
                    throw new DeploymentException(string.Format(Resources.PoolNotFound));
                }

                var diskPool = DiskInstallAction.GetMaxPool(agent, pools);

                // Create the target storage
                PoolLogicalDiskData poolLogicalDisk = null;
                try
                {
                    // The target takes the source disk's size and sector size.
                    poolLogicalDisk = agent.StorageProxy.CreatePoolLogicalDisk(diskPool.Id, PoolVolumeType.OnDemandDevice, disk.Size,
                     disk.SectorSize, DataSize.Zero, DataSize.Zero, false);
                    // disk is replaced by the value AddMirror returns, and the result reports that
                    // disk's Id and Alias.
                    disk = agent.StorageProxy.AddMirror(disk.Id, poolLogicalDisk.Id, true, null);
                }
                catch (Exception)
                {
                    //Delete the created pool logical disk when we go into error state, specifically,
                    //when adding the mirror failed.
                    try
                    {
                        // If CreatePoolLogicalDisk itself failed, nothing was created and nothing
                        // is deleted.
                        if (poolLogicalDisk != null)
                        {
                            agent.StorageProxy.DeleteLogicalDisk(poolLogicalDisk.Id);
                        }
                    }
                    catch(Exception ex)
                    {
                        // A failed cleanup is only logged, so the original exception is the one
                        // rethrown.
                        DeploymentLog.Write(ex);
                    }

                    throw;
                }


                result.DiskId = disk.Id;
                result.DiskName = disk.Alias;
                // Lists every server in our group, not only the server holding the mirror.
                result.PossibleOwners = allEvveVexs.Select(s => s.HostName).ToArray();
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            result.State = ResultState.Succeeded;

            return result;
        }

        #endregion Action Members
    }
}
