/*
 * Carries the id, alias and size of the virtual disk found by the disk check.
 */
using EvveVex.Executive;
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	public class DiskResult : ExecutivePrerequisiteResult
	{
		public string DiskId { get; set; }
		
		public string DiskName { get; set; }
		
		public DataSize DiskSize { get; set; }
	}
}
