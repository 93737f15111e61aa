/*
 * Checks that virtual disk DiskId is looped back over a Null-type SCSI port to each of its hosts
 * in our server group. All storage collections are fetched once and then matched in memory. For
 * each server it needs three things: a logical disk for the virtual disk, a target domain whose
 * target and initiator host are both that server, and a target device on one of the server's Null
 * ports that uses that port at both ends and is tied to the logical disk by a logical unit. The
 * result is Passed only when the count of qualifying servers equals the number of servers checked.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using EvveVex.Executive;
using EvveVex.Executive.Scsi;
using EvveVex.SmartDeployment.Common.Attributes;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
namespace EvveVex.SmartDeployment.Actions.Validation
{
	public class DiskNullPortAssignLoopResult : DiskAssignLoopResult
	{
	}
	public class DiskNullPortAssignLoopPrerequisite : DiskAssignLoopPrerequisite<DiskNullPortAssignLoopResult>
	{
		public override DiskNullPortAssignLoopResult Execute()
		{
			DiskNullPortAssignLoopResult diskNullPortAssignLoopResult = base.Execute() ?? new DiskNullPortAssignLoopResult();
			try
			{
				ServiceProxy storageProxy = ServiceProxy.Connect(ComputerName, Credential).StorageProxy;
				VirtualDiskData virtualDisk = (from d in storageProxy.GetVirtualDisks()
				where ((Identifiable)d).Id.Equals(DiskId)
				select d).FirstOrDefault();
				// If the disk ID is unknown, no check runs and the result is returned as the base
				// produced it.
				if (virtualDisk != null)
				{
					// First throws if no group is flagged OurGroup. That exception is logged and
					// rethrown below.
					ServerHostGroupData ourGroup = (from g in storageProxy.GetServerGroups()
					where g.OurGroup
					select g).First();
					ServerHostData[] serverList = (from s in storageProxy.GetServers()
					where s.GroupId.Equals(((Identifiable)ourGroup).Id)
					select s).ToArray();
					// An optional ServerName narrows the list to one host name, ignoring case.
					if (!string.IsNullOrWhiteSpace(ServerName))
					{
						serverList = (from s in serverList
						where string.Equals(s.HostName, ServerName, StringComparison.OrdinalIgnoreCase)
						select s).ToArray();
					}
					// Only the disk's first and second hosts are kept, so at most two servers are
					// checked.
					serverList = (from s in serverList
					where ((Identifiable)s).Id.Equals(virtualDisk.FirstHostId) || ((Identifiable)s).Id.Equals(virtualDisk.SecondHostId)
					select s).ToArray();
					VirtualTargetDomainData[] targetDomains = storageProxy.GetTargetDomains();
					VirtualTargetDeviceData[] targetDevices = storageProxy.GetTargetDevices();
					ScsiPortData[] ports = storageProxy.GetPorts();
					LogicalDiskData[] logicalDisks = storageProxy.GetLogicalDisks();
					VirtualLogicalUnitData[] logicalUnits = storageProxy.GetLogicalUnits();
					int num = 0;
					foreach (ServerHostData server in serverList)
					{
						LogicalDiskData logicalDisk = (from d in logicalDisks
						where ((Identifiable)server).Id.Equals(d.ServerHostId) && ((Identifiable)virtualDisk).Id.Equals(d.VirtualDiskId)
						select d).FirstOrDefault();
						VirtualTargetDomainData domain = (from d in targetDomains
						where d.TargetHostId.Equals(((Identifiable)server).Id) && d.InitiatorHostId != null && d.InitiatorHostId.Equals(((Identifiable)server).Id)
						select d).FirstOrDefault();
						// A server that has no logical disk or no loopback domain is skipped
						// without being counted, so the check fails.
						if (logicalDisk == null || domain == null)
						{
							continue;
						}
						foreach (ScsiPortData port in from p in ports
						where ((Identifiable)server).Id.Equals(p.HostId) && p.PortType == ScsiPortType.Null
						select p)
						{
							VirtualTargetDeviceData device = (from d in targetDevices
							where d.TargetDomainId.Equals(((Identifiable)domain).Id) && d.TargetPortId.Equals(((Identifiable)port).Id) && d.InitiatorPortId.Equals(((Identifiable)port).Id)
							select d).FirstOrDefault();
							if (device != null && (from u in logicalUnits
							where u.LogicalDiskId.Equals(((Identifiable)logicalDisk).Id) && u.VirtualTargetDeviceId.Equals(((Identifiable)device).Id)
							select u).FirstOrDefault() != null)
							{
								num++;
								// The break counts each server at most once, even when several
								// ports qualify, so num cannot exceed serverList.Length.
								break;
							}
						}
					}
					// For example, with two hosts where only one has a matching device, num is 1,
					// not 2, and the result is not marked Passed. An empty serverList gives 0 ==
					// 0.
					if (num == serverList.Length)
					{
						((ActionResult)diskNullPortAssignLoopResult).State = ResultState.Passed;
					}
				}
			}
			catch (Exception ex)
			{
				Common.Logging.DeploymentLog.Write(ex);
				throw;
			}
			return diskNullPortAssignLoopResult;
		}
	}
}
