/*
 * Maps a virtual disk back to each of its host servers through a loopback Fibre port, where one
 * port is both target and initiator. The servers are those in the local server group that host the
 * disk as first or second host, optionally narrowed to ServerName. For each server, the first
 * Fibre port that yields a device and a logical unit wins. If any server gets none, every mapping
 * created in this call is unmapped, and the original error is logged and rethrown.
 */
using EvveVex.Executive;
using Scsi = EvveVex.Executive.Scsi;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using EvveVex.SmartDeployment.Actions.Properties;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class DiskNullPortAssignLoopInstallAction : DiskAssignLoopInstallAction<DiskNullPortAssignLoopInstallResult>
    {
        public override DiskNullPortAssignLoopInstallResult Execute()
        {
            var result = base.Execute() ?? new DiskNullPortAssignLoopInstallResult();

            try
            {
                var proxy = ServiceProxy.Connect(ComputerName, Credential).StorageProxy;

                // First throws if no group is flagged as ours, and below if no virtual disk
                // matches DiskId. The outer catch logs and rethrows in both cases.
                var ourGroup = proxy.GetServerGroups().First(g => g.OurGroup);
                var servers = proxy.GetServers().Where(s => s.GroupId.Equals(ourGroup.Id));

                if (!string.IsNullOrWhiteSpace(ServerName))
                {
                    // Host names are matched ignoring case.
                    servers = servers.Where(s => string.Equals(s.HostName, ServerName, StringComparison.OrdinalIgnoreCase)).ToArray();
                }

                var virtualDisk = proxy.GetVirtualDisks().First(d => d.Id.Equals(DiskId));
                servers = servers.Where(s => s.Id.Equals(virtualDisk.FirstHostId) || s.Id.Equals(virtualDisk.SecondHostId)).ToArray();

                // These lists are read once as snapshots, and objects created below are not added
                // back to them.
                var domains = proxy.GetTargetDomains();
                var devices = proxy.GetTargetDevices();
                var ports = proxy.GetPorts();
                var logicalDisks = proxy.GetLogicalDisks();
                var logicalUnits = proxy.GetLogicalUnits();
                var removalList = new Dictionary<VirtualLogicalUnitData, ScsiPortNexusData>();

                try
                {
                    foreach (var server in servers)
                    {
                        var logicalDisk = logicalDisks.First(d => server.Id.Equals(d.ServerHostId) && virtualDisk.Id.Equals(d.VirtualDiskId));
                        // Reuses a domain whose target and initiator host are both this server,
                        // and creates one otherwise.
                        var domain = domains.FirstOrDefault(d => d.TargetHostId.Equals(server.Id) && d.InitiatorHostId.Equals(server.Id))
                                     ?? proxy.CreateTargetDomain(server.Id, server.Id);

                        var successCounter = 0;

                        foreach (var port in ports.Where(p => server.Id.Equals(p.HostId) && p.PortType == Scsi.ScsiPortType.Fibre))
                        {
                            // Putting the same port on both sides of the nexus is what makes the
                            // path a loopback.
                            var nexus = new ScsiPortNexusData {TargetPortId = port.Id, InitiatorPortId = port.Id};

                            try
                            {
                                var device = devices.FirstOrDefault(d => d.TargetDomainId.Equals(domain.Id) && d.TargetPortId.Equals(port.Id) && d.InitiatorPortId.Equals(port.Id))
                                             ?? proxy.CreateTargetDevice(domain.Id, nexus);

                                var logicalUnit = logicalUnits.FirstOrDefault(u => u.LogicalDiskId.Equals(logicalDisk.Id) && u.VirtualTargetDeviceId.Equals(device.Id));

                                // Only mappings made here go into removalList, so mappings that
                                // already existed are left alone on rollback.
                                if (logicalUnit == null)
                                {
                                    var lun = proxy.GetNextFreeLun(device.Id);
                                    logicalUnit = proxy.MapLogicalDisk(logicalDisk.Id, nexus, lun, server.Id, LogicalUnitType.Disk);

                                    removalList.Add(logicalUnit, nexus);
                                }

                                successCounter++;

                                // The loop stops at the first port that works, so successCounter
                                // ends as 0 or 1 and each server gets at most one new mapping.
                                break;
                            }
                            catch (Exception ex)
                            {
                                DeploymentLog.Write(ex.Message, LogEntryType.Warning);
                                //swallow exception, try another port
                            }
                        }

                        // For example, server A maps on its second port after the first throws,
                        // but server B has no working Fibre port. B throws here, and A's new
                        // mapping is undone below.
                        if (successCounter == 0)
                        {
                            throw new Exception(string.Format(Resources.NullPortAssignFailed, virtualDisk.Alias, server.HostName));
                        }
                    }
                }
                catch (Exception)
                {
                    try
                    {
                        // Each recorded logical disk is unmapped with the nexus it was mapped
                        // with. One failed unmap ends the loop, so later entries stay mapped.
                        foreach (var logicalUnit in removalList.Keys)
                        {
                            proxy.UnmapLogicalDisk(logicalUnit.LogicalDiskId, removalList[logicalUnit]);
                        }
                    }
                    catch (Exception ex)
                    {
                        DeploymentLog.Write(ex.Message, LogEntryType.Warning);
                        //swallow exception, throw original one
                    }

                    throw;
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            
            result.State = Common.Entity.ResultState.Completed;

            return result;
        }
    }
}
