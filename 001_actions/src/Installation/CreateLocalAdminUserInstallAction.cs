using System;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using EvveVex.Integrations.Common.Core;
using EvveVex.Integrations.Common.Management;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;
using EvveVex.SmartDeployment.Actions.Properties;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class CreateLocalAdminUserResult : ManagementActionResult
    {
    }

    /// <summary>
    /// Ensures a local user exists, has a password that never expires, and belongs to the local
    /// Administrators group. Each step runs a command on the target through ProcessInstallAction.
    /// </summary>
    public class CreateLocalAdminUserInstallAction : ManagementAction<CreateLocalAdminUserResult>
    {
        /// <summary>
        /// Gets or sets the User Name for creating an account in the administrator group.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the Password for the User.
        /// </summary>
        public SecureString Password { get; set; }

        /// <summary>
        /// Gets or sets the Full Name for the User.
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// Gets or sets the Comment for the User.
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Forces new password, if user with the same name already exists. Default value is 'true'.
        /// </summary>
        public bool ForcePassword { get; set; } = true;

        public override bool ValidateParameters()
        {
            var basicCheck = base.ValidateParameters();

            try
            {
                // Double quotes are rejected because the name is wrapped in double quotes on the
                // net.exe command lines. A backslash is rejected as well.
                if (string.IsNullOrWhiteSpace(UserName) || (UserName.IndexOf('\\') != -1) || (UserName.IndexOf('"') != -1))
                {
                    throw new ActionParameterException("Parameter: UserName");
                }

                // An empty password is rejected. The quote check needs the plain text, so the
                // password is unsecured during validation.
                if (Password == null || Password.Length < 1 || Password.ToUnsecureString().IndexOf('"') != -1)
                {
                    throw new ActionParameterException("Parameter: Password");
                }

                // Null FullName or Comment is allowed and becomes an empty quoted value
                // (/fullname:"") when concatenated.
                if ((FullName != null && FullName.IndexOf('"') != -1) || (Comment != null && Comment.IndexOf('"') != -1))
                {
                    throw new ActionParameterException("Parameters: FullName, Comment");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return basicCheck;
        }

        #region Action Members

        public override CreateLocalAdminUserResult Execute()
        {
            var result = base.Execute() ?? new CreateLocalAdminUserResult();

            try
            {
                var proxy = ManagementProxy.Connect(ComputerName, Credential);

                // Account names are compared ignoring case, as Windows treats them.
                if (proxy.GetUserAccounts().FirstOrDefault(u => u.Name.Equals(UserName, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    // user does not exist, create it
                    CreateUser();
                    // This must follow CreateUser because wmic selects the account by name.
                    SetUserPasswordExpiresFalse();
                    // Any step that does not return Succeeded throws, so later steps are skipped.
                    // A user that was already created is left in place.
                    AddUserToAdminGroup();
                }
                else
                {
                    // user exists, force password
                    if (ForcePassword)
                    {
                        SetUserPassword();
                    }

                    SetUserPasswordExpiresFalse();

                    // If the existing user is not in the admin group, add that
                    if (proxy.GetLocalAdministrators()
                        .FirstOrDefault(u => u.Name.Equals(UserName, StringComparison.OrdinalIgnoreCase)) == null)
                    {
                        AddUserToAdminGroup();
                    }
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            result.State = ResultState.Succeeded;

            return result;
        }

        private void CreateUser()
        {
            var createUserAction = new ProcessInstallAction
            {
                ComputerName = ComputerName,
                Credential = Credential,
                CommandLine = "net.exe user \"" + UserName + "\" \"" + Password.ToUnsecureString() + "\" /add /fullname:\"" + FullName + "\" /comment:\"" + Comment + "\""
            };
            var result = createUserAction.Execute();
            if (result.State != ResultState.Succeeded)
            {
                throw new InternalActionException(string.Format(Resources.InternalActionException, createUserAction.GetType().Name));
            }
        }

        private void SetUserPasswordExpiresFalse()
        {
            var setUserPassExpAction = new ProcessInstallAction
            {
                ComputerName = ComputerName,
                Credential = Credential,
                CommandLine = "wmic.exe useraccount where \"name = '" + UserName.Replace("'", "\\'") + "'\" set passwordexpires=FALSE"
            };
            var result = setUserPassExpAction.Execute();
            if (result.State != ResultState.Succeeded)
            {
                throw new InternalActionException(string.Format(Resources.InternalActionException, setUserPassExpAction.GetType().Name));
            }
        }

        private void AddUserToAdminGroup()
        {
            // Dynamically determine Administrators group name based on local machine locale
            // https://social.technet.microsoft.com/Forums/en-US/8643570e-7f3f-47e0-b6bd-f7064c3645c0/how-to-add-user-to-local-administrators-group?forum=ITCG

            var addAdminAction = new ProcessInstallAction
            {
                ComputerName = ComputerName,
                Credential = Credential,
                CommandLine = "powershell.exe -Command \"$AdminGroupName = (Get-WmiObject -Class Win32_Group -Filter 'LocalAccount = True AND SID = \\\"S-1-5-32-544\\\"').Name; net.exe localgroup $AdminGroupName '" + EscapePowerShellSingleQuoted(UserName) + "' /add\" "
            };
            var result = addAdminAction.Execute();
            if (result.State != ResultState.Succeeded)
            {
                throw new InternalActionException(string.Format(Resources.InternalActionException, addAdminAction.GetType().Name));
            }
        }

        /// <summary>
        /// Doubles each quote character, so O'Neil becomes O''Neil and reads back as O'Neil inside
        /// '...'.
        /// </summary>
        private static string EscapePowerShellSingleQuoted(string value)
        {
            // PowerShell treats the typographic single quotes as quote characters as well
            return Regex.Replace(value, "['\u2018\u2019\u201A\u201B]", "$0$0");
        }

        /// <summary>
        /// Resets the password of an existing user only. The password is passed in double quotes,
        /// as in CreateUser.
        /// </summary>
        private void SetUserPassword()
        {
            var setPassAction = new ProcessInstallAction
            {
                ComputerName = ComputerName,
                Credential = Credential,
                CommandLine = "net user \"" + UserName + "\" \"" + Password.ToUnsecureString() + "\""
            };
            var result = setPassAction.Execute();
            if (result.State != ResultState.Succeeded)
            {
                throw new InternalActionException(string.Format(Resources.InternalActionException, setPassAction.GetType().Name));
            }
        }

        #endregion Action Members
    }
}
