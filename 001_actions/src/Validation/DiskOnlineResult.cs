/*
 * Result of the disk-online poll; it adds nothing to its base result.
 */
namespace EvveVex.SmartDeployment.Actions.Validation
{
	public class DiskOnlineResult : EvveVex.SmartDeployment.Common.Entity.ExecutivePrerequisiteResult
	{
	}
}
