/*
 * Checks that virtual disk DiskId is looped back over iSCSI to each of its hosts in our server
 * group. It counts distinct links at each level rather than walking each server. It gathers the
 * logical disks of that virtual disk on the remaining servers, then the disk-type logical units
 * over those disks, the target devices of those units, and the target domains of those devices. It
 * passes when three counts each equal the server count: distinct logical disks among the units,
 * distinct domains among the devices, and domains whose initiator host equals their target host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Common.Attributes;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
namespace EvveVex.SmartDeployment.Actions.Validation
{
	public class DiskiSCSIAssignLoopPrerequisite : DiskAssignLoopPrerequisite<DiskiSCSIAssignLoopResult>
	{
		public override DiskiSCSIAssignLoopResult Execute()
		{
			DiskiSCSIAssignLoopResult diskiSCSIAssignLoopResult = base.Execute() ?? new DiskiSCSIAssignLoopResult();
			try
			{
				EvveVex.Executive.ClientProxies.IBaseServiceAgent<ServiceProxy> iBaseServiceAgent = ServiceProxy.Connect(ComputerName, Credential);
				// First throws when no group is flagged OurGroup. The exception is logged and
				// rethrown.
				ServerHostGroupData ourGroup = (from g in iBaseServiceAgent.StorageProxy.GetServerGroups()
				where g.OurGroup
				select g).First();
				ServerHostData[] ourServers = iBaseServiceAgent.StorageProxy.GetServers().Where((ServerHostData s) => s.GroupId.Equals(((Identifiable)ourGroup).Id)).ToArray();
				// An optional ServerName narrows the list to one host name, ignoring case.
				if (!string.IsNullOrWhiteSpace(ServerName))
				{
					ourServers = (from s in ourServers
					where string.Equals(s.HostName, ServerName, StringComparison.OrdinalIgnoreCase)
					select s).ToArray();
				}
				VirtualDiskData[] virtualDisks = iBaseServiceAgent.StorageProxy.GetVirtualDisks();
				VirtualDiskData virtualDiskData = (from d in virtualDisks
				where ((Identifiable)d).Id.Equals(DiskId)
				select d).FirstOrDefault();
				// If the disk ID is unknown, the server list is not narrowed further and the
				// result keeps its starting state.
				if (virtualDiskData != null)
				{
					ourServers = (from s in ourServers
					where ((Identifiable)s).Id.Equals(virtualDiskData.FirstHostId) || ((Identifiable)s).Id.Equals(virtualDiskData.SecondHostId)
					select s).ToArray();
					List<LogicalDiskData> logicalDiskList = (from l in iBaseServiceAgent.StorageProxy.GetLogicalDisks()
					where ((Identifiable)virtualDiskData).Id.Equals(l.VirtualDiskId) && ourServers.Any((ServerHostData s) => ((Identifiable)s).Id.Equals(l.ServerHostId))
					select l).ToList();
					// Only units of type Disk count, so units of other types do not add logical
					// disks.
					List<VirtualLogicalUnitData> logicalUnitList = (from u in iBaseServiceAgent.StorageProxy.GetLogicalUnits()
					where u.Type == LogicalUnitType.Disk && logicalDiskList.Any((LogicalDiskData l) => ((Identifiable)l).Id.Equals(u.LogicalDiskId))
					select u).ToList();
					// The lookup's Count is the number of distinct LogicalDiskId values. For
					// example, two servers whose units cover logical disks A and B give 2 == 2.
					if (logicalUnitList.ToLookup((VirtualLogicalUnitData u) => u.LogicalDiskId).Count == ourServers.Length)
					{
						List<VirtualTargetDeviceData> targetDeviceList = (from t in iBaseServiceAgent.StorageProxy.GetTargetDevices()
						where logicalUnitList.Any((VirtualLogicalUnitData u) => ((Identifiable)t).Id.Equals(u.VirtualTargetDeviceId))
						select t).ToList();
						// If two devices share one domain, that domain counts once, so with two
						// servers 1 != 2 and the check fails. An InitiatorHostId equal to its
						// TargetHostId marks a domain looping back to the same host.
						if (targetDeviceList.ToLookup((VirtualTargetDeviceData t) => t.TargetDomainId).Count == ourServers.Length && (from d in iBaseServiceAgent.StorageProxy.GetTargetDomains()
						where targetDeviceList.Any((VirtualTargetDeviceData t) => ((Identifiable)d).Id.Equals(t.TargetDomainId))
						select d).ToList().Count((VirtualTargetDomainData d) => d.InitiatorHostId != null && d.InitiatorHostId.Equals(d.TargetHostId)) == ourServers.Length)
						{
							((ActionResult)diskiSCSIAssignLoopResult).State = ResultState.Passed;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Common.Logging.DeploymentLog.Write(ex);
				throw;
			}
			return diskiSCSIAssignLoopResult;
		}
	}
}
