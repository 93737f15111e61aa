using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	/// <summary>
	/// Class that checks if a user is in a specified role.
	/// </summary>
	public class UserInRoleResult : ExecutivePrerequisiteResult
	{
	}
}
