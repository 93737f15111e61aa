/*
 * Succeeds only when the target machine accepts an executive connection and the user then passes
 * the owners-role check of UserInRolePrerequisite; a failed connection leaves the result without
 * Success instead of throwing.
 */
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System;

namespace EvveVex.SmartDeployment.Actions.Validation
{

	public class CurrentUserResult : ExecutivePrerequisiteResult
	{
	}

	/// <summary>
	///     Prerequisite action that checks if current logged in user has administrator privileges.
	/// </summary>
	public class CurrentUserPrerequisite : ExecutivePrerequisite<CurrentUserResult>
	{

		public override CurrentUserResult Execute()
		{
			var result = base.Execute() ?? new CurrentUserResult();

			try
			{
				if (CanCurrentUserConnect(ComputerName))
				{
					// The role check runs only after the connection test succeeds, and it is given
					// just ComputerName and the owners role id.
					var userInRoleResult = new UserInRolePrerequisite()
					{
						ComputerName = ComputerName,
						UserRoleId = DcsUserRoleInfo.OwnersRoleId
					}.Execute();

					if (userInRoleResult.State == ResultState.Success)
					{
						result.State = ResultState.Success;
					}
				}
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}
			return result;
		}

		public static bool CanCurrentUserConnect(string computerName)
		{
			var action = new ExecutiveConnectionPrerequisite
			{
				ComputerName = computerName
			};
			ActionResult result;
			try
			{
				result = action.Execute();
			}
			catch
			{
				// Any exception from the connection check counts as a failed connection, and a
				// null result also yields false.
				result = null;
			}

			return result?.State == ResultState.Success;
		}
	}
}
