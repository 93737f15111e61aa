/*
 * Provisions a virtual disk on the storage service behind ComputerName and reports how to reach
 * it. ValidateParameters checks Size and Name, then Execute picks one or two servers from the
 * service's own group, each with a pool. It reuses a disk whose alias equals Name, or builds a new
 * one from one logical disk per chosen pool. GetMaxPool picks the partner pool when no server is
 * named. Each failure is logged and rethrown, and State becomes Success only when Execute runs
 * through.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Collections.Generic;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class DiskInstallAction : ExecutiveAction<DiskInstallResult>
    {
        /// <summary>
        /// Prefix passed to GetNextVirtualDiskAlias when Name is blank, so the service hands back a
        /// free alias built from it.
        /// </summary>
        private const string DefaultAlias = "Smart Deployment Virtual Disk"; 
        
        /// <summary>
        /// Gets or sets the disk name.
        /// </summary>
        /// <value>The disk name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>The size.</value>
        public DataSize Size { get; set; }

        /// <summary>
        /// Gets or sets the name of the server.
        /// </summary>
        /// <value>The name of the server.</value>
        public string ServerName { get; set; }

        /// <summary>
        /// Validates the parameters.
        /// </summary>
        /// <returns><c>true</c> if parameters are valid, <c>false</c> otherwise.</returns>
        /// <exception cref="ActionParameterException"></exception>
        public override bool ValidateParameters()
        {
            // The base result is kept and returned; the checks below can only throw, never turn it
            // to false.
            var result = base.ValidateParameters();

            try
            {
                // A null Size or a zero value is rejected, since the logical disks below are
                // created with exactly this size.
                if (Size == null || Size.Value == 0)
                {
                    throw new ActionParameterException("Parameter: Size");
                }

                // A blank Name is allowed and later leads to a generated alias; only a non-blank
                // name over 44 characters is rejected.
                if (!string.IsNullOrWhiteSpace(Name) && Name.Length > 44)
                {
                    throw new ActionParameterException("Parameter: Name");
                }
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);

                // The exception is logged here and still reaches the caller unchanged.
                throw;
            }

            return result;
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        /// <returns>An instance of <see cref="ActionResult"/> indicating the result of the action execution.</returns>
        public override DiskInstallResult Execute()
        {
            // If the base returns null, a fresh result is used, so the fields set below always
            // have a target.
            var result = base.Execute() ?? new DiskInstallResult();

            try
            {
                var proxy = ServiceProxy.Connect(ComputerName, Credential);

                // First throws if no group is flagged OurGroup, and every server used later comes
                // from this group.
                var ourGroup = proxy.StorageProxy.GetServerGroups().First(g => g.OurGroup);
                var ourServers =
                    proxy.StorageProxy.GetServers().Where(s => s.GroupId.Equals(ourGroup.Id)).ToArray();
                var pools = proxy.StorageProxy.GetDiskPools();
                var disks = proxy.StorageProxy.GetVirtualDisks();

                if (!string.IsNullOrWhiteSpace(ServerName))
                {
                    // With ServerName given, the disk uses only that one server; First throws if
                    // no host name in the group matches, ignoring case.
                    ourServers = new[] {ourServers.First(s => s.HostName.Equals(ServerName, StringComparison.OrdinalIgnoreCase))};
                }
                else
                {
                    // Without ServerName, the local server is taken, paired with the server of the
                    // best pool that is not on the local machine.
                    var server = ourServers.First(s => IsLocal(s.HostName));

                    var otherPools = pools.Where(p => !p.ServerId.Equals(server.Id)).ToArray();

                    if (otherPools.Length == 0)
                    {
                        throw new DeploymentException(string.Format(Resources.PoolNotFound));
                    }

                    var pool = GetMaxPool(proxy, otherPools);

                    // The partner is always a second, distinct server, because otherPools leaves
                    // out the local server's pools.
                    ourServers = new[] {server, ourServers.First(s => s.Id.Equals(pool.ServerId))};
                }

                // Groups the pools of the chosen servers by server id, giving one group per server
                // that owns a pool.
                var poolsToUse = pools.Where(p => ourServers.Any(s => s.Id.Equals(p.ServerId))).ToLookup(p => p.ServerId);

                // Every chosen server must own at least one pool, or there is nothing to place a
                // logical disk on.
                if (poolsToUse.Count != ourServers.Length || poolsToUse.Any(p => !p.Any()))
                {
                    throw new DeploymentException(string.Format(Resources.PoolNotFound));
                }

                // An empty or null Name matches no alias, so this stays null and a new disk is
                // built.
                var disk = disks.FirstOrDefault(d => d.Alias.Equals(Name, StringComparison.OrdinalIgnoreCase));

                if (disk == null)
                {
                    var alias = !string.IsNullOrWhiteSpace(Name) ? Name : proxy.StorageProxy.GetNextVirtualDiskAlias(DefaultAlias);

                    // One server gives a NonMirrored disk and two servers give a LocallyMirrored
                    // one.
                    disk = new VirtualDiskData
                    {
                        Alias = alias,
                        Size = Size,
                        Type = ourServers.Length == 1 ? VirtualDiskType.NonMirrored: VirtualDiskType.LocallyMirrored
                    };

                    var pool1 = new List<DiskPoolData>();
                    foreach (var pool in poolsToUse)
                    {
                        // Within each server's pools, the first pool with the smallest sector size
                        // is chosen; for pools of 4096 and 512, the 512 one wins.
                        var minSectorSize = pool.Min(p => p.SectorSize);

                        var selectedPool = pool.First(p => p.SectorSize == minSectorSize);

                        if (selectedPool.PoolStatus == DiskPoolStatus.Foreign)
                        {
                            // A Foreign pool is imported before a logical disk is carved from it.
                            proxy.StorageProxy.ImportPool(selectedPool.Id);
                        }

                        pool1.Add(selectedPool);
                    }

                    // The disk takes the largest sector size among the chosen pools; with 512 on
                    // one server and 4096 on the other, it gets 4096.
                    disk.SectorSize = pool1.Max(p => p.SectorSize);

                    var disks1 = new List<PoolLogicalDiskData>();

                    try
                    {
                        foreach (var pool in pool1)
                        {
                            // Each logical disk has the full requested size and the shared sector
                            // size, so the copies on both servers match.
                            var ldisk = proxy.StorageProxy.CreatePoolLogicalDisk(pool.Id, PoolVolumeType.Single, Size,
                                disk.SectorSize, DataSize.Zero, DataSize.Zero, false);

                            disks1.Add(ldisk);
                        }

                        // The first logical disk id is always passed; the second and third only
                        // when that many were created, null otherwise.
                        disk =
                            proxy.StorageProxy.CreateVirtualDiskEx2(
                                disk,
                                disks1[0].Id,
                                disks1.Count > 1 ? disks1[1].Id : null,
                                disks1.Count > 2 ? disks1[2].Id : null, true, null);
                    }
                    catch (Exception)
                    {
                        // Rollback deletes the logical disks created so far; an error while
                        // cleaning up is only logged, so the original exception is what gets
                        // rethrown.
                        try
                        {
                            foreach (var ldisk in disks1)
                            {
                                proxy.StorageProxy.DeleteLogicalDisk(ldisk.Id);
                            }
                        }
                        catch (Exception exception)
                        {
                            DeploymentLog.Write(exception);
                        }

                        throw;
                    }
                }
                else
                {
                    // An existing disk with this alias is reused only if its size and mirror type
                    // match what would be built now.
                    if (disk.Size != Size ||
                        disk.Type != (ourServers.Length == 1 ? VirtualDiskType.NonMirrored : VirtualDiskType.LocallyMirrored)
                    )
                    {
                        throw new DeploymentException(string.Format(Resources.InvalidDiskPropertiesException, disk.Alias));
                    }
                }

                result.DiskId = disk.Id;
                result.ScsiDeviceIdString = disk.ScsiDeviceIdString;
                result.DiskName = disk.Alias;
                // The host names of the servers that hold the disk's storage.
                result.PossibleOwners = ourServers.Select(s => s.HostName).ToArray();
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);

                throw;
            }

            // Reached only when nothing threw; every failure path above leaves State untouched.
            result.State = ResultState.Success;

            return result;
        }

        internal static DiskPoolData GetMaxPool(EvveVex.Executive.ClientProxies.IBaseServiceAgent<ServiceProxy> agent, DiskPoolData[] pools)
        {
            // Loads gross and net pool performance records from the service, then keeps only those
            // that belong to the candidate pools.
            var performances = agent.StorageProxy.GetPerformanceByType(PerformanceType.DiskPoolGrossDataPerformance,
                PerformanceType.DiskPoolNetDataPerformance);

            var poolIds = pools.Select(p => p.Id).ToArray();

            // Sorts by BytesAvailable, largest first; First throws if no record belongs to a
            // candidate pool.
            var maxPerfData = performances
                .Where(p => poolIds.Contains(p.ObjectId))
                .OrderByDescending(p => ((DiskPoolPerformance) p.PerformanceData).BytesAvailable)
                .First();

            return pools.First(p => p.Id.Equals(maxPerfData.ObjectId));
        }
    }
}
