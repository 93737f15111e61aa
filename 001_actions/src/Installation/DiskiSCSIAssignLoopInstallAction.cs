/*
 * Maps one virtual disk over iSCSI to the servers that hold it, after running the base action. It
 * connects to the remote storage service and picks the servers of our group that host the disk. It
 * then pairs each server's initiator with those of its target ports that have a connected session.
 * For every pair it reuses or creates a target domain, a target device and a logical unit. If this
 * fails, the objects created so far are unmapped and deleted, and the error is logged and
 * rethrown; only a run with no exception sets Success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class DiskiSCSIAssignLoopInstallAction : DiskAssignLoopInstallAction<DiskiSCSIAssignLoopInstallResult>
    {
        public override DiskiSCSIAssignLoopInstallResult Execute()
        {

            // The base result may be null, in which case a fresh result is used.
            var result = base.Execute() ?? new DiskiSCSIAssignLoopInstallResult();

            try
            {
                var remoteService = ServiceProxy.Connect(ComputerName, Credential);

                // First throws if no group is flagged as ours, which ends the action in the outer
                // catch.
                var ourGroup = remoteService.StorageProxy.GetServerGroups().First(g => g.OurGroup);
                var hostData = remoteService.StorageProxy.GetServers().Where(s => s.GroupId.Equals(ourGroup.Id))
                                            .ToArray();
                // A blank ServerName keeps every server of the group; otherwise only the host name
                // matching it, ignoring case, remains.
                if(!string.IsNullOrWhiteSpace(ServerName))
                    hostData = hostData.Where(s=> String.Equals(s.HostName,ServerName,StringComparison.OrdinalIgnoreCase)).ToArray();
                var ports = remoteService.StorageProxy.GetPorts();
                var disks = remoteService.StorageProxy.GetLogicalDisks();
                var virtualDisks = remoteService.StorageProxy.GetVirtualDisks();
                var targetDevices = new VirtualTargetDeviceData[0];
                var sessions = remoteService.StorageProxy.GetiScsiSessions();
                // First throws when DiskId matches no virtual disk.
                var virtualDisk = virtualDisks.First(d => d.Id.Equals(DiskId, StringComparison.OrdinalIgnoreCase));
                // Narrows the servers to the disk's two hosts; with FirstHostId A and SecondHostId
                // B, a group of A, B and C leaves A and B.
                hostData = hostData.Where(s => s.Id.Equals(virtualDisk.FirstHostId) || s.Id.Equals(virtualDisk.SecondHostId)).ToArray();

                // Groups ports by host so each map below holds one host's ports.
                var serverPorts = ports.OfType<ServerScsiPortData>().ToLookup(p => p.HostId);
         
                var initTarget = new Dictionary<ServerMSiScsiInitiatorData, IList<ServeriScsiPortData>>();
                foreach (var map in serverPorts)
                {
                    if (hostData.Any(s => s.Id.Equals(map.Key, StringComparison.OrdinalIgnoreCase)))
                    {
                        // Only the first initiator entry of a host is used; a host without one
                        // adds no entry, which the count check below then rejects.
                        var initiator = map.OfType<ServerMSiScsiInitiatorData>().FirstOrDefault();
                        if (initiator != null)
                        {
                            initTarget.Add(initiator, new List<ServeriScsiPortData>());
                            foreach (var sessionTarget in map.OfType<ServeriScsiPortData>().Where(p=>p.ServerPortProperties.Role.HasFlag(ServerScsiPortRole.Target)))
                            {
                                // A target port counts only if a connected session links this
                                // initiator to it by name; sessions without a target are skipped.
                                if (sessions.Where(s=>s.Target !=null).Any(s => s.Target.InitiatorId.Equals(initiator.Id, StringComparison.OrdinalIgnoreCase) && s.Target.TargetName.Equals(sessionTarget.PortName,StringComparison.OrdinalIgnoreCase) && s.Connected))
                                {
                                    initTarget[initiator].Add(sessionTarget);
                                }
                            }
                        }
                    }
                }
                // Every remaining host needs an initiator with at least one connected target port,
                // or the action fails before anything is created.
                if (initTarget.Count != hostData.Length || initTarget.Any(m=>m.Value.Count==0))
                    throw new DeploymentException(String.Format(Properties.Resources.ConnectionNotFound));

                // These lists hold only objects created in this run, so the rollback removes
                // nothing that existed before.
                var unitsData = new List<VirtualLogicalUnitData>();
                var targetDeviceData = new List<VirtualTargetDeviceData>();
                var targetDomains = new List<VirtualTargetDomainData>();

                try
                {
                    foreach (var initiator in initTarget.Keys)
                    {
                        foreach (var target in initTarget[initiator])
                        {
                            var nexus = new ScsiPortNexusData {TargetPortId = target.Id, InitiatorPortId= initiator.Id};
                            //Make sure there is a target domain for any subtarget of the port
                            var domains = remoteService.StorageProxy.GetTargetDomains();
                            // Domains and devices are reread on each pass so objects created in
                            // earlier passes are found and reused; targetDevices also feeds the
                            // rollback lookup.
                            targetDevices = remoteService.StorageProxy.GetTargetDevices();
                            // A domain is keyed by the pair of target host and initiator host.
                            var targetDomain = domains.FirstOrDefault(domain => domain.TargetHostId.Equals(target.HostId) && domain.InitiatorHostId.Equals(initiator.HostId));
                            if (targetDomain == null)
                            {
                                targetDomain = remoteService.StorageProxy.CreateTargetDomain(initiator.HostId, target.HostId);
                                targetDomains.Add(targetDomain);
                            }

                            var targetDevice = targetDevices.FirstOrDefault(device => device.TargetDomainId.Equals(targetDomain.Id) && device.TargetPortId.Equals(target.Id) && device.InitiatorPortId.Equals(initiator.Id));
                            if (targetDevice == null)
                            {
                                targetDevice = remoteService.StorageProxy.CreateTargetDevice(targetDomain.Id,nexus);
                                targetDeviceData.Add(targetDevice);
                            }

                            // The LUN is fetched before checking for an existing unit and is used
                            // only when a new mapping is made.
                            var unitLun = remoteService.StorageProxy.GetNextFreeLun(targetDevice.Id);
                            // Picks the logical disk on the target's host that backs this virtual
                            // disk; First throws if there is none.
                            var logicalDisk = disks.First(ldisk => ldisk.ServerHostId !=null && ldisk.ServerHostId.Equals(target.HostId) && (ldisk.VirtualDiskId !=null && ldisk.VirtualDiskId.Equals(virtualDisk.Id)));

                            var virtualUnitData = remoteService.StorageProxy.GetLogicalUnits().FirstOrDefault(unit => unit.LogicalDiskId.Equals(logicalDisk.Id) && unit.VirtualTargetDeviceId.Equals(targetDevice.Id));
                            if (virtualUnitData == null)
                            {
                                virtualUnitData = remoteService.StorageProxy.MapLogicalDisk(logicalDisk.Id, nexus, unitLun, logicalDisk.ServerHostId, LogicalUnitType.iSCSI);
                                unitsData.Add(virtualUnitData);
                            }
                        }
                    }
                }


                catch (Exception)
                {
                    try
                    {
                        // The undo order is units first, then devices, then domains, so nothing is
                        // deleted while a created object still refers to it.
                        foreach (var unitData in unitsData)
                        {
                            var targetDevice = targetDevices.FirstOrDefault(d => d.Id == unitData.VirtualTargetDeviceId);
                            if (targetDevice != null)
                            {
                                // The nexus for the unmap is rebuilt from the device's own target
                                // and initiator ports.
                                var nexus = new ScsiPortNexusData { TargetPortId = targetDevice.TargetPortId, InitiatorPortId = targetDevice.InitiatorPortId };
                                remoteService.StorageProxy.UnmapLogicalDisk(unitData.LogicalDiskId,nexus);
                            }
                        }
                        foreach (var targetDeviceDatum in targetDeviceData)
                        {
                            remoteService.StorageProxy.DeleteTargetDevice(targetDeviceDatum.Id);
                        }
                        foreach (var targetDomain in targetDomains)
                        {
                            remoteService.StorageProxy.DeleteTargetDomain(targetDomain.Id);
                        }
                    }
                    catch (Exception e)
                    {
                        // A cleanup failure is only logged, so the original exception is the one
                        // rethrown below.
                        DeploymentLog.Write(e);
                    }
                    throw;
                }

            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                // Every failure, including one that cleanup already handled, is logged here and
                // rethrown.
                throw;
            }

            // Reached only when no exception occurred.
            result.State = ResultState.Success;
            return result;
        }
    }
}
