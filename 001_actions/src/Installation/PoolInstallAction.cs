/*
 * Creates a storage pool on each chosen server that has none, using eligible physical disks. It
 * connects to the service on ComputerName and narrows the servers to ServerName when given. It
 * then polls up to ten times, 30 seconds apart, until every reported disk is a plain
 * PhysicalDiskData in one of the two pinned states. The disks are filtered and grouped by host.
 * The action fails if a chosen server has neither disks nor a pool. Each pool uses only the disks
 * with the smallest sector size.
 */
using System;
using System.Linq;
using System.Threading;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class PoolInstallResult : ExecutiveActionResult
    {
    }

    /// <summary>
    /// Creates a pool
    /// </summary>
    public class PoolInstallAction : ExecutiveAction<PoolInstallResult>
    {
        /// <summary>
        /// CreatePool receives UnitSize * 2048 = 262,144.
        /// </summary>
        private const uint UnitSize = 128;
        private const int MaxTierCount = 3;

        /// <summary>
        /// Server to create pool. All servers if not supplied.
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// Create storage pool from unused physical disks
        /// </summary>
        public override PoolInstallResult Execute()
        {
            PoolInstallResult result = base.Execute() ?? new PoolInstallResult();
            try
            {
                EvveVex.Executive.ClientProxies.IBaseServiceAgent<ServiceProxy> serviceProxy = ServiceProxy.Connect(ComputerName, Credential);

                ServerHostData[] servers = serviceProxy.StorageProxy.GetServers();
                if (!string.IsNullOrWhiteSpace(ServerName))
                {
                    // First throws InvalidOperationException when no server's HostName matches,
                    // case-insensitively.
                    servers = new[] { servers.First(s => s.HostName.Equals(ServerName, StringComparison.OrdinalIgnoreCase)) };
                }

                DiskPoolData[] pools = serviceProxy.StorageProxy.GetDiskPools();
                // A disk qualifies only if its exact type is PhysicalDiskData, it has no pool
                // member id, is not in use, not the boot disk, not partitioned, and, since
                // isAvailable is negated, its status is PinnedOnline or PinnedOnlineInteractive.
                Func<PhysicalDiskData, bool> diskFilter = d =>
                {
                    bool isSystemPhysicalDisk = d.GetType() == typeof(PhysicalDiskData);
                    bool isAvailable = d.DiskStatus != PhysicalDiskStatus.PinnedOnline && d.DiskStatus != PhysicalDiskStatus.PinnedOnlineInteractive;
                    bool isUnused = string.IsNullOrWhiteSpace(d.PoolMemberId) && !d.InUse && !d.IsBootDisk && !d.Partitioned;
                    return isSystemPhysicalDisk && isUnused && !isAvailable;
                };

                PhysicalDiskData[] disks = serviceProxy.StorageProxy.GetPhysicalDisks();
                const int diskMaxRetryCount = 10;
                // Exits early once all disks are pinned; otherwise the tenth pass still sleeps and
                // refetches, so the wait can reach 10 * 30 = 300 seconds, after which it proceeds
                // with whatever the last fetch returned.
                for (int i = 0; i < diskMaxRetryCount; i++)
                {
                    int offlineDiskCount = disks.Count(d => d.GetType() == typeof(PhysicalDiskData) &&
                                                            (d.DiskStatus == PhysicalDiskStatus.PinnedOnline || d.DiskStatus == PhysicalDiskStatus.PinnedOnlineInteractive));
                    if (offlineDiskCount == disks.Count())
                    {
                        break;
                    }
                    Thread.Sleep(TimeSpan.FromSeconds(30));
                    disks = serviceProxy.StorageProxy.GetPhysicalDisks();
                }
                // Pools keyed by ServerId and eligible disks keyed by HostId, both matched against
                // ServerHostData.Id.
                var poolMap = pools.ToLookup(p => p.ServerId);
                var diskMap = disks.Where(diskFilter).ToLookup(p => p.HostId);

                // Throws if any chosen server has neither an eligible disk nor an existing pool.
                if (servers.Any(s => !diskMap[s.Id].Any() && !poolMap[s.Id].Any()))
                {
                    throw new DeploymentException(string.Format(Resources.PhysicalDiskNotFound));
                }

                foreach (ServerHostData server in servers)
                {
                    // Servers that already own a pool are skipped, so a rerun creates pools only
                    // where none exist.
                    if (!poolMap.Contains(server.Id))
                    {
                        string poolName = serviceProxy.StorageProxy.GetNextPoolAlias(server.Id);
                        // Groups by sector size and keeps the smallest group, e.g. sectors 512,
                        // 512 and 4096 give a pool of the two 512-byte disks.
                        var diskBlocks = diskMap[server.Id].ToLookup(d => d.SectorSize);
                        DataSize blockSize = diskBlocks.Min(g => g.Key);
                        var chosenDisks = diskBlocks[blockSize];
                        // The chosen sector size is cast through ulong to uint for the block size
                        // argument.
                        serviceProxy.StorageProxy.CreatePool(server.Id, (uint)(ulong) blockSize, UnitSize * 2048, poolName,
                            null,
                            chosenDisks.Select(d => d.Id).ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            result.State = ResultState.Succeed;
            return result;
        }
    }
}
