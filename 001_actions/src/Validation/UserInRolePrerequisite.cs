/*
 * Checks whether the connecting user holds the role UserRoleId on the target service, choosing the
 * method by service version. Services older than 15.0.500.6509 support only the owners role,
 * tested by whether the user may register and delete a client; newer ones report the current
 * user's role ids directly.
 */
using EvveVex.Executive;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Actions.Properties;
using System;
using System.Linq;

namespace EvveVex.SmartDeployment.Actions.Validation
{

	public class UserInRolePrerequisite : ExecutivePrerequisite<UserInRoleResult>
	{
		private const string AuthorizationErrorType = "AuthorizationException";

		private static readonly Version CurrentUserApiVersion = new Version(15, 0, 500, 6509);

		/// <summary>
		///     Gets or sets the requested role identification.
		/// </summary>
		public Guid UserRoleId { get; set; }

		public override UserInRoleResult Execute()
		{
			var result = base.Execute() ?? new UserInRoleResult();

			try
			{
                var proxy = ServiceProxy.Connect(ComputerName, Credential);
                var dcsVersion = new Version(proxy.ServiceVersion.ProductVersion.Build);

                // Version compares field by field, so 15.0.400.9999 takes this older path while
                // 15.0.500.6509 itself uses the role API.
                if (dcsVersion < CurrentUserApiVersion)
				{
					if (!DcsUserRoleInfo.OwnersRoleId.Equals(UserRoleId))
					{
						throw new NotSupportedException(string.Format(Resources.UserInRoleNotSupported, UserRoleId, dcsVersion, CurrentUserApiVersion));
					}

					var hasWritePrivileges = HasUserWritePrivileges(proxy.StorageProxy);

					if (hasWritePrivileges)
					{
						result.State = ResultState.Success;
					}
					return result;
				}


                if (IsCurrentUserInRole(proxy.StorageProxy))
				{
					result.State = ResultState.Success;
				}
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}
			return result;
		}

		private bool IsCurrentUserInRole(IAuthorizationService proxy)
		{
			var userDetails = proxy.GetCurrentUser();
			if (userDetails == null)
			{
				// With no user details returned, only a request for the owners role succeeds.
				return DcsUserRoleInfo.OwnersRoleId.Equals(UserRoleId);
			}
			return userDetails.RoleIds.Any(r => UserRoleId.Equals(new Guid(r)));
		}

		private bool HasUserWritePrivileges(ServiceProxy proxy)
		{
			var hasWritePrivileges = false;

			try
			{
				// N.B.: This operation shouldn't take more than a few seconds.
				var registerResult = proxy.RegisterClient(Guid.NewGuid().GetHashCode().ToString("X"));
				System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));
				proxy.DeleteClient(registerResult.Id);
				hasWritePrivileges = true;
			}
			catch (System.ServiceModel.FaultException<ExecutiveError> ex)
			{
				// Only an authorization fault, matched case-insensitively on its error type, means
				// no write privileges; other faults propagate to Execute, which logs and rethrows
				// them.
				if (!ex.Detail.ErrorType.Equals(AuthorizationErrorType, StringComparison.OrdinalIgnoreCase))
				{
					throw;
				}
			}

			return hasWritePrivileges;
		}
	}
}
