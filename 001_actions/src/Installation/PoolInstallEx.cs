/*
 * Creates a storage pool on each selected server that has none yet, through the storage proxy on
 * ComputerName. It narrows the server list, then polls the physical disks until all of them are in
 * FailoverReserve or Ignored state. It keeps the free, unpartitioned, non-boot disks and picks the
 * smallest-sector group per server. It assigns tiers by serial number and starts pool creation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.Executive.ClientProxies;
using EvveVex.SmartDeployment.Actions.Properties;
using System.Threading;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class PoolInstallExResult : ExecutiveActionResult
    {
    }

    public class PoolInstallExAction : ExecutiveAction<PoolInstallExResult>
    {
        public String ServerName { get; set; }

        /// <summary>
        /// Treated as megabytes: Execute multiplies it by 1024 * 1024 to get the allocation unit in
        /// bytes.
        /// </summary>
        public UInt32 SAU { get; set; }

        public int MaxTier { get; set; }

        /// <summary>
        /// Keys are matched case-sensitively against each disk's inquiry serial. Disks whose serial
        /// is absent here are left out of the pool request.
        /// </summary>
        public Dictionary<String, Int32> PhysicalDiskSerialIdTierMap { get; set; }


        public override PoolInstallExResult Execute()
        {
            PoolInstallExResult result = base.Execute() ?? new PoolInstallExResult();

            try
            {
                IBaseServiceAgent<ServiceProxy> service = ServiceProxy.Connect(ComputerName, Credential);
                ServerHostData[] servers = service.StorageProxy.GetServers();
                if (!String.IsNullOrWhiteSpace(ServerName))
                {
                    // First throws if no server matches, case-insensitively. A blank ServerName
                    // keeps every server.
                    servers = new[] { servers.First(s => s.HostName.Equals(ServerName, StringComparison.OrdinalIgnoreCase)) };
                }
                DiskPoolData[] pools = service.StorageProxy.GetDiskPools();
                // Candidate disks must be exactly PhysicalDiskData, not a subtype. They must be in
                // FailoverReserve or Ignored state, with no pool membership and not in use, boot
                // or partitioned.
                Func<PhysicalDiskData, Boolean> filter = d => d.GetType() == typeof(PhysicalDiskData) && (d.DiskStatus == PhysicalDiskStatus.FailoverReserve ||
                    d.DiskStatus == PhysicalDiskStatus.Ignored) && String.IsNullOrWhiteSpace(d.PoolMemberId) && !d.InUse && !d.IsBootDisk && !d.Partitioned;
                var physicalDiskList = service.StorageProxy.GetPhysicalDisks();

                // Polls at most 10 times, 30 seconds apart, so it waits up to about 5 minutes.
                // After the last try it continues with whatever list it fetched, even if not every
                // disk has settled.
                for (var i = 0; i < 10; i++)
                {
                    var physicalDisksToIgnoreCount = physicalDiskList.Count(d => d.GetType() == typeof(PhysicalDiskData) && ((d.DiskStatus == PhysicalDiskStatus.FailoverReserve)
                    || (d.DiskStatus == PhysicalDiskStatus.Ignored)));
                    if (physicalDisksToIgnoreCount == physicalDiskList.Count())
                    {
                        break;
                    }
                    Thread.Sleep(TimeSpan.FromSeconds(30));
                    physicalDiskList = service.StorageProxy.GetPhysicalDisks();
                }

                var poolMap = pools.ToLookup(p => p.ServerId);
                var diskMap = physicalDiskList.Where(filter).ToLookup(p => p.HostId);
                // Fails the whole action before anything is created if any selected server has
                // neither candidate disks nor an existing pool.
                if (servers.Any(s => !diskMap[s.Id].Any() && !poolMap[s.Id].Any()))
                {
                    throw new DeploymentException(String.Format(Resources.PhysicalDiskNotFound));
                }

                foreach (var server in servers)
                {
                    // Servers that already own a pool are skipped, so rerunning the action does
                    // not create a second pool.
                    if (poolMap.Contains(server.Id))
                        continue;

                    String alias = service.StorageProxy.GetNextPoolAlias(server.Id);
                    var groupedDisks = diskMap[server.Id].ToLookup(d => d.SectorSize);
                    // Mixed sector sizes are not pooled together. Only disks with the smallest
                    // sector size are used, for example the 512-byte disks when 512 and 4096 are
                    // both present.
                    var minSectorSize = groupedDisks.Min(g => g.Key);
                    var disks = groupedDisks[minSectorSize];
                    var diskToTierMap = new Dictionary<String, Int32>();

                    foreach (var physicalDisk in disks)
                    {
                        foreach (var item in PhysicalDiskSerialIdTierMap)
                        {
                            if (physicalDisk.InquiryData.Serial.Equals(item.Key, StringComparison.Ordinal))
                            {
                                diskToTierMap[physicalDisk.Id] = item.Value;
                                break;
                            }
                        }
                    }

                    var minSAU = new DataSize((SAU * 1024 * 1024));
                    // The fourth argument is the allocation unit as a sector count: SAU 128 gives
                    // 134217728 bytes, 262144 sectors of 512 bytes. The disk ids and tiers come
                    // from the same dictionary, so the two arrays stay aligned.
                    service.StorageProxy.StartCreatePoolEx(server.Id, (UInt32)(UInt64)minSectorSize, (UInt32)(UInt64)(minSAU/minSectorSize), alias, null, diskToTierMap.Keys.ToArray(), diskToTierMap.Values.ToArray(), MaxTier, 0, false);

                }
            }
            catch (Exception exc)
            {
                DeploymentLog.Write(exc);
                throw;
            }

            // Reached only when no exception escaped, so Success means every create call was
            // issued.
            result.State = ResultState.Success;
            return result;
        }
    }
}
