/*
 * Result of the free-space check, holding the resolved device id and its free space in bytes.
 */
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	public class DiskFreeSpaceResult : RemotePrerequisiteResult
	{
		public string ActualDisk { get; set; }
		
		public decimal ActualFreeSpace { get; set; }
	}
}
