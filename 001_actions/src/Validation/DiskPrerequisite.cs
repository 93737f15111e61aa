/*
 * Checks that a virtual disk with a given alias exists in the storage service with the expected
 * size, type and owner. A single selected server expects a BYOD disk whose first host is that
 * server. Several servers expect a mirrored disk. The disk's id, name and size are reported
 * whenever the alias is found, even when the check fails.
 */
using System;
using System.Linq;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	public class DiskPrerequisite : ExecutivePrerequisite<DiskResult>
	{
		public string Name { get; set; }
		
		public DataSize Size { get; set; }
		
		public string ServerName { get; set; }
		
		public override bool ValidateParameters()
		{
			bool baseValue = base.ValidateParameters();
			try
			{
				if (Size == null || Size.Value == 0)
					throw new ActionParameterException("Parameter: Size");
				// The name must be non-blank and at most 44 characters long.
				if (string.IsNullOrWhiteSpace(Name) || (Name.Length > 44))
					throw new ActionParameterException("Parameter: Name");
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}
			return baseValue;
		}
		
		public override DiskResult Execute()
		{
			DiskResult result = base.Execute() ?? new DiskResult();
			try
			{
				var proxy = ServiceProxy.Connect(ComputerName, Credential);
				ServerHostData[] serverList = proxy.StorageProxy.GetServers();
				if (!string.IsNullOrWhiteSpace(ServerName))
					serverList = new[] { serverList.First(s => s.HostName.Equals(ServerName, StringComparison.OrdinalIgnoreCase)) };
				// The alias is matched case-insensitively, and the first match is used.
				VirtualDiskData disk = proxy.StorageProxy.GetVirtualDisks()
					.FirstOrDefault(d => d.Alias.Equals(Name, StringComparison.OrdinalIgnoreCase));
				if (disk != null)
				{
					// For example, if ServerName selects host A, the disk must be BYOD with
					// FirstHostId equal to A's id. With three servers, only the size and the
					// Mirrored type are checked.
					bool valid = (disk.Size == Size) && (disk.Type == (serverList.Length == 1 ? VirtualDiskType.BYOD : VirtualDiskType.Mirrored));
					if (serverList.Length == 1)
						valid = valid && disk.FirstHostId.Equals(serverList[0].Id);
					if (valid)
						result.State = ResultState.Success;
					result.DiskId = disk.Id;
					result.DiskName = disk.Alias;
					result.DiskSize = disk.Size;
				}
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}
			return result;
		}
	}
}
