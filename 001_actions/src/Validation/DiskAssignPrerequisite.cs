/*
 * Checks that a given virtual disk appears among the physical disks that the storage service on
 * ComputerName reports for a given host. ValidateParameters rejects a blank DiskId. Execute marks
 * the result Passed only when one reported disk matches both HostId and DiskId, ignoring case.
 * Both methods log any exception and then rethrow it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Common.Attributes;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
namespace EvveVex.SmartDeployment.Actions.Validation
{
	public class DiskAssignResult : ExecutivePrerequisiteResult
	{
	}
	public class DiskAssignPrerequisite : ExecutivePrerequisite<DiskAssignResult>
	{
		[Label("Disk ID", Order = 1)]
		[Description("The ID of the EvveVex virtual disk.")]
		public string DiskId
		{
			get;
			set;
		}

		[Label("Target host ID", Order = 2)]
		[Description("The ID of the host to be verified.")]
		public string HostId
		{
			get;
			set;
		}

		public override bool ValidateParameters()
		{
			bool result = base.ValidateParameters();
			try
			{
				if (string.IsNullOrWhiteSpace(DiskId))
				{
					throw new Common.ActionParameterException("Parameter: DiskId");
				}
			}
			catch (Exception ex)
			{
				Common.Logging.DeploymentLog.Write(ex);
				throw;
			}
			return result;
		}

		public override DiskAssignResult Execute()
		{
			// The base result may be null, so a new result is created. If no disk matches, the
			// result keeps whatever state it started with.
			DiskAssignResult diskAssignResult = base.Execute() ?? new DiskAssignResult();
			try
			{
				// Only entries of type EvveVexDiskData are considered. HostId is not checked by
				// ValidateParameters, so a null HostId matches no disk.
				if (ServiceProxy.Connect(ComputerName, Credential).StorageProxy.GetPhysicalDisks().OfType<EvveVexDiskData>().FirstOrDefault((EvveVexDiskData d) => ((PhysicalDiskData)d).HostId.Equals(HostId, StringComparison.OrdinalIgnoreCase) && d.VirtualDiskId.Equals(DiskId, StringComparison.OrdinalIgnoreCase)) != null)
				{
					((ActionResult)diskAssignResult).State = ResultState.Passed;
				}
			}
			catch (Exception ex)
			{
				Common.Logging.DeploymentLog.Write(ex);
				throw;
			}
			return diskAssignResult;
		}
	}
}
