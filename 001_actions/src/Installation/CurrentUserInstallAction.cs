/*
 * Makes sure the account running this process can connect to the storage service on ComputerName
 * and holds the owners role. If the connect check fails, it creates that user through the storage
 * proxy, assigns the owners role, then checks again. If the user can already connect, it only
 * verifies the role with UserInRolePrerequisite. Every failure is logged and rethrown, so
 * Completed is set only when no exception escapes.
 */
using System;
using System.Linq;
using System.ServiceModel;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation {

	public class CurrentUserInstallResult : ExecutiveActionResult {
	}

	public class CurrentUserInstallAction : ExecutiveAction<CurrentUserInstallResult> {

		public override CurrentUserInstallResult Execute() {
			CurrentUserInstallResult result = base.Execute() ?? new CurrentUserInstallResult();

			try {
				if(!CurrentUserPrerequisite.CanCurrentUserConnect(base.ComputerName)) {
					try {
						this.RegisterCurrentUser();
					}
					catch(FaultException<ExecutiveError> e) {
						// A USER_LACKING_RIGHTS fault from registration is rewrapped with the
						// UserCannotConnect message and keeps the fault as the inner exception.
						// Any other fault is rethrown unchanged.
						if(e.Detail.Status == ExecutiveStatus.USER_LACKING_RIGHTS) {
							throw new Exception(EvveVex.SmartDeployment.Actions.Properties.Resources.UserCannotConnect, e);
						}
						throw;
					}
					//Check again
					if(!CurrentUserPrerequisite.CanCurrentUserConnect(base.ComputerName)) {
						throw new Exception(EvveVex.SmartDeployment.Actions.Properties.Resources.UserCannotConnect);
					}
				} else {
					//Check role
					var userInRolePrerequisite = new UserInRolePrerequisite {
						ComputerName = base.ComputerName,
						UserRoleId = DcsUserRoleInfo.OwnersRoleId
					};
					var hasOwnerRoleResult = userInRolePrerequisite.Execute();
					if(hasOwnerRoleResult.State != ResultState.Completed) {
						throw new Exception(EvveVex.SmartDeployment.Actions.Properties.Resources.UserWithoutRoleExistsException);
					}
				}

			}
			catch(Exception e) {
				DeploymentLog.Write(e);
				throw;
			}

			result.State = ResultState.Completed;
			return result;
		}


		private void RegisterCurrentUser() {
			var proxy = ServiceProxy.Connect(base.ComputerName, base.Credential).StorageProxy;

			var userName = Environment.UserName;
			if(!Environment.UserDomainName.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase)) {
				userName = String.Format(@"{0}\{1}", Environment.UserDomainName, userName);
			}
			var user = proxy.CreateUser(userName, null, null);
			// First throws when no role's parsed Id matches the owners role id, and Guid.Parse
			// throws on an Id that is not a GUID.
			var roleData = proxy.GetRoles().First(r => DcsUserRoleInfo.OwnersRoleId.Equals(Guid.Parse(r.Id)));
			proxy.AssignRole(user.Id, roleData.Id);
		}
	}
}
