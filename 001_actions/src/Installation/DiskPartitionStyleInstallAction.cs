using System;
using System.Collections.Generic;
using System.Linq;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.Executive;
using EvveVex.Integrations.Common.Management;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// Result type for the <see cref="DiskPartitionStyleInstallAction"/> action.
    /// </summary>
    public class DiskPartitionStyleInstallResult : ExecutiveActionResult
    {
        /// <summary>
        /// The disks that exist on the running servers.
        /// Grouped by host name.
        /// </summary>
        public IDictionary<string, List<PhysicalDiskData>> AllDiskData { get; set; }

        /// <summary>
        /// The disks that matched this action's filter.
        /// Grouped by host name.
        /// </summary>
        public IDictionary<string, List<PhysicalDiskData>> ValidDiskData { get; set; }

        /// <summary>
        /// The disks that where converted.
        /// Grouped by host name.
        /// </summary>
        public IDictionary<string, List<PhysicalDiskData>> ConvertedDiskData { get; set; }
    }

    /// <summary>
    /// Unusually, the work this action is doing is not performed by PowerShell.
    /// It is using SMAPI because it needs to convert Disks to a possibly new type,
    /// and the disks may exist on different servers.
    /// </summary>
    public class DiskPartitionStyleInstallAction : ExecutiveAction<DiskPartitionStyleInstallResult>
    {
        /// <summary>
        /// If present, only this servers disks will be checked.
        /// </summary>
        public string ServerName { get; set; }

        /// <inheritdoc />
        public override DiskPartitionStyleInstallResult Execute()
        {
            // The base result may be null, so a fresh result is used in that case.
            var result = base.Execute() ?? new DiskPartitionStyleInstallResult();

            try
            {
                var service = ServiceProxy.Connect(ComputerName, Credential);
                var serverList = service.StorageProxy.GetServers();
                if (!string.IsNullOrWhiteSpace(ServerName))
                {
                    // First throws InvalidOperationException when no server has this host name
                    // (compared case-insensitively).
                    serverList = new[] { serverList.First(s => s.HostName.Equals(ServerName, StringComparison.OrdinalIgnoreCase)) };
                }

                // The exact type check leaves out subclasses of PhysicalDiskData. Only disks whose
                // HostId matches a listed server are kept.
                var physicalDisks = service
                    .StorageProxy
                    .GetPhysicalDisks()
                    .Where(d => d.GetType() == typeof(PhysicalDiskData))
                    .Where(d => serverList.Any(s => s.Id.Equals(d.HostId, StringComparison.OrdinalIgnoreCase)))
                    .ToList();

                // Each disk's HostId is mapped to that server's HostName. Servers with no disks
                // get no entry.
                result.AllDiskData = physicalDisks // All disks for a server.
                    .ToLookup(d => serverList.First(s => s.Id.Equals(d.HostId, StringComparison.OrdinalIgnoreCase)).HostName)
                    .ToDictionary(i => i.Key, i => i.ToList());

                Func<PhysicalDiskData, bool> predicate =
                    d => d.GetType() == typeof(PhysicalDiskData)
                        && !d.InUse
                        && !d.IsBootDisk
                        && !d.Partitioned
                        && d.Type == DiskType.Main
                        && d.DiskStatus == PhysicalDiskStatus.Online
                        && d.PresenceStatus == PresenceStatus.Present;

                // Disks that match our filter.
                var diskMapping = physicalDisks.Where(predicate).ToLookup(d => d.HostId);

                result.ValidDiskData = physicalDisks // All disks for a server.
                    .Where(predicate) // In the filter list.
                    .ToLookup(d => serverList.First(s => s.Id.Equals(d.HostId, StringComparison.OrdinalIgnoreCase)).HostName)
                    .ToDictionary(i => i.Key, i => i.ToList());

                result.ConvertedDiskData = new Dictionary<string, List<PhysicalDiskData>>();

                // Grouping is by HostId, so each server is connected to and refreshed only once.
                foreach (var diskMap in diskMapping)
                {
                    if (!string.IsNullOrWhiteSpace(diskMap.Key))
                    {
                        var targetServer = serverList.First(s => s.Id.Equals(diskMap.Key, StringComparison.OrdinalIgnoreCase));
                        // Every server with a valid disk gets an entry, even if nothing ends up
                        // converted.
                        result.ConvertedDiskData.Add((targetServer).HostName, new List<PhysicalDiskData>());
                        var management = ManagementProxy.Connect(targetServer.HostName);
                        // Disks are refreshed before the read so the partition styles checked
                        // below are current.
                        management.RefreshDisks();
                        var msftDisks = management.GetDisks().ToArray();

                        foreach (var diskData in diskMap)
                        {
                            // Disks are matched to the management view by index. A disk with no
                            // match is skipped.
                            var msftDisk = msftDisks.FirstOrDefault(d => d.DiskIndex.Equals((uint)diskData.DiskIndex));

                            // Disks that are already GPT are left alone and are not listed as
                            // converted.
                            if (msftDisk != null && msftDisk.PartitionStyle != DiskPartitionStyle.GPT)
                            {
                                // The Begin/End pair blocks until the release finishes, so the
                                // disk is unprotected before any partition change.
                                if (diskData.Protected)
                                {
                                    // Quickly unprotect the disk.
                                    service.StorageProxy.Service.EndReleaseDisk(service.StorageProxy.Service.BeginReleaseDisk(diskData.Id, null, null));
                                }
                                // to clear out the partition style we need to
                                // swicth it twice, first to a raw disk, the
                                // to GPT/MBR.
                                management.SetDiskPartitionStyle((uint)msftDisk.DiskIndex, DiskPartitionStyle.RAW);
                                // The order is RAW first, then GPT. Skipping the RAW step would
                                // leave the old style uncleared.
                                management.SetDiskPartitionStyle((uint)msftDisk.DiskIndex, DiskPartitionStyle.GPT);
                                result.ConvertedDiskData[targetServer.HostName].Add(diskData);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            // State is set to Success even when no disk was converted.
            result.State = ResultState.Success;
            return result;
        }
    }
}
