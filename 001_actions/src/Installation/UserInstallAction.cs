using EvveVex.Executive;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Linq;
using System.Net;
using System.ServiceModel;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    ///     Represents an action that installs a new user.
    /// </summary>
    public class UserInstallAction : ExecutiveAction<UserInstallResult>
    {
        #region Constants
        /// <summary>
        /// The replication role is found by this exact alias, created on first use and shared by
        /// later users.
        /// </summary>
        private const string ReplicationRoleName = "VVol Replication Privileges";
        #endregion

        #region Properties
        /// <summary>
        ///     Gets or sets the new user's credential.
        /// </summary>
        /// <value>
        ///     The new user's credential.
        /// </value>
        public NetworkCredential NewUserCredential { get; set; }

        /// <summary>
        ///     Gets or sets is the 'Owner' role included to user or not.
        /// </summary>
        /// <value>
        ///     Is the 'Owner' role included to user or not.
        /// </value>
        public bool IsOnwerRole { get; set; } = true;

        /// <summary>
        ///     Gets or sets is the 'Reader' role included to user or not.
        /// </summary>
        /// <value>
        ///     Is the 'Reader' role included to user or not.
        /// </value>
        public bool IsReaderRole { get; set; }

        /// <summary>
        ///     Gets or sets is the 'VVol Managers' role included to user or not.
        /// </summary>
        /// <value>
        ///     Is the 'VVol Managers' role included to user or not.
        /// </value>
        public bool IsVVolManagersRole { get; set; }
        #endregion

        #region ActionBase Implementation
        /// <summary>
        ///     Validates the configured parameters and throws an exception if the configuration is invalid;
        ///     otherwise, passes.
        /// </summary>
        /// <returns>A Boolean identifying whether the operation occurred as expected.</returns>
        /// <exception cref="ActionParameterException">Thrown when the action has missing or invalid configuration.</exception>
        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();

            try
            {
                if (NewUserCredential == null)
                {
                    throw new ActionParameterException($"Parameter: {nameof(this.NewUserCredential)}");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        ///     Executes the action using the configured parameters.
        /// </summary>
        /// <returns>The execution result.</returns>
        public override UserInstallResult Execute()
        {
            var result = base.Execute() ?? new UserInstallResult();
            try
            {
                // A user who cannot connect is created and given the requested roles. A user who
                // can connect only has those roles verified; except for the replication role,
                // roles are never assigned here.
                if (!UserPrerequisite.CanUserConnect(this.ComputerName, this.NewUserCredential))
                {
                    try
                    {
                        this.RegisterUser();
                    }
                    catch (FaultException<ExecutiveError> ex)
                    {
                        // Status 21 during registration is reported as the cannot-connect error,
                        // with the fault kept as the inner exception. Any other fault is rethrown
                        // unchanged.
                        if (ex.Detail.Status == (ExecutiveStatus)21)
                        {
                            throw new Exception(Resources.UserCannotConnect, ex);
                        }
                        throw;
                    }

                    // Registration counts as successful only when a second connection attempt with
                    // the new credential succeeds.
                    if (!UserPrerequisite.CanUserConnect(this.ComputerName, this.NewUserCredential))
                    {
                        throw new Exception(Resources.UserCannotConnect);
                    }
                }
                else
                {
                    // Each role check connects with the new user's credential. A missing role
                    // fails the action instead of being granted.
                    if (this.IsOnwerRole)
                    {
                        var userInRoleAction = new UserInRolePrerequisite
                        {
                            ComputerName = this.ComputerName,
                            Credential = this.NewUserCredential,
                            UserRoleId = DcsUserRoleInfo.OwnersRoleId
                        };

                        if (userInRoleAction.Execute().State != ResultState.Passed)
                        {
                            throw new Exception(Resources.UserWithoutRoleExistsException);
                        }
                    }

                    if (IsReaderRole)
                    {
                        var userInRoleAction = new UserInRolePrerequisite
                        {
                            ComputerName = this.ComputerName,
                            Credential = this.NewUserCredential,
                            UserRoleId = DcsUserRoleInfo.ReadersRoleId
                        };

                        if (userInRoleAction.Execute().State != ResultState.Passed)
                        {
                            throw new Exception(Resources.UserWithoutReadersRoleExistsException);
                        }
                    }

                    if (IsVVolManagersRole)
                    {
                        var userInRoleAction = new UserInRolePrerequisite
                        {
                            ComputerName = this.ComputerName,
                            Credential = this.NewUserCredential,
                            UserRoleId = DcsUserRoleInfo.VVolManagersRoleId
                        };

                        if (userInRoleAction.Execute().State != ResultState.Passed)
                        {
                            throw new Exception(Resources.UserWithoutVVolManagersRoleExistsException);
                        }

                        // The lookup and assignment use the action's own credential, not the new
                        // user's. The name match ignores case, and First throws when no such user
                        // exists.
                        var proxy = ServiceProxy.Connect(this.ComputerName, this.Credential).StorageProxy;
                        var userData = proxy.GetUsers().First(user => user.Name.Equals(this.NewUserCredential.UserName, StringComparison.OrdinalIgnoreCase));
                        // This runs on every execution for an existing VVol manager, so the
                        // replication assignment can be repeated for a user who already holds it.
                        this.UserAssignReplicationRole(userData, proxy);
                    }
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            result.State = ResultState.Passed;
            return result;
        }
        #endregion

        private void RegisterUser()
        {
            var proxy = ServiceProxy.Connect(this.ComputerName, this.Credential).StorageProxy;
            // Roles are assigned in the order owner, reader, VVol managers. A failure partway
            // through leaves the user created with only some of its roles.
            var user = proxy.CreateUser(this.NewUserCredential.UserName);

            if (IsOnwerRole)
            {
                // Role IDs are parsed as GUIDs, so a non-GUID Id makes Guid.Parse throw. First
                // throws when the role is absent.
                var role = proxy.GetRoles().First(r => DcsUserRoleInfo.OwnersRoleId.Equals(Guid.Parse(r.Id)));
                proxy.AssignRole(user.Id, role.Id);
            }
            if (IsReaderRole)
            {
                var role = proxy.GetRoles().First(r => DcsUserRoleInfo.ReadersRoleId.Equals(Guid.Parse(r.Id)));
                proxy.AssignRole(user.Id, role.Id);
            }
            if (IsVVolManagersRole)
            {
                var role = proxy.GetRoles().First(r => DcsUserRoleInfo.VVolManagersRoleId.Equals(Guid.Parse(r.Id)));
                proxy.AssignRole(user.Id, role.Id);
                this.UserAssignReplicationRole(user, proxy);
            }
        }

        private void UserAssignReplicationRole(UserData userData, ServiceProxy proxy)
        {
            // The privilege set is used only when the replication role has to be created, and it
            // grants replication privileges alone.
            var privilegeSet = PrivilegeSet.Empty;
            privilegeSet.Replications = ReplicationPrivileges.Grant;

            // The alias match is exact and case-sensitive, so any other spelling leads to a second
            // role being created.
            var rolesAlias = proxy.GetRoles().FirstOrDefault(r => r.Alias.Equals(ReplicationRoleName));
            if (rolesAlias is null)
            {
                var description = $"Role with {ReplicationRoleName.ToLower()}";
                var role = proxy.CreateRole(ReplicationRoleName, description, privilegeSet);
                proxy.AssignRole(userData.Id, role.Id);
            }
            else
            {
                proxy.AssignRole(userData.Id, rolesAlias.Id);
            }
        }
    }
}
