using System;
using System.Data.SqlClient;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.SqlServer;

namespace EvveVex.SmartDeployment.Actions.SqlServer {
    /// <summary>
    /// Represents a role member result.
    /// </summary>
    public class IsSrvRoleMemberResult : SqlServerPrerequisiteResult { }

    /// <summary>
    /// Checks whether a server user is a member of a role.
    /// </summary>
    public class IsSrvRoleMemberPrerequisite : SqlServerPrerequisite<IsSrvRoleMemberResult> {
        /// <summary>
        /// Gets or sets the SQL Server server-level role.
        /// </summary>
        public SqlServerSrvRole Role { get; set; }

        /// <summary>
        /// Checks if the SQL Server login is a member of a SQL Server server-level role.
        /// </summary>
        /// <returns>Returns the action result.</returns>
        public override IsSrvRoleMemberResult Execute() {
            var ret = base.Execute() ?? new IsSrvRoleMemberResult();
            try {
                var proxy = SqlServerProxy.Connect(ComputerName, Credential);
                using(var command = new SqlCommand("SELECT IS_SRVROLEMEMBER(@role_name)", proxy.DataItem)) {
                    // The role is sent as the enum member's name, so each SqlServerSrvRole member
                    // name must match a SQL Server role name exactly.
                    command.Parameters.AddWithValue($@"@role_name", Enum.GetName(typeof(SqlServerSrvRole), Role));
                    var result = command.ExecuteScalar();
                    // IS_SRVROLEMEMBER returns 1 for a member, 0 for a non-member and NULL for an
                    // invalid role. Only 1 sets Success. The cast assumes the int result the
                    // function returns.
                    if(result != DBNull.Value && (Int32)result == 1) ret.State = ResultState.Success;
                }
            } catch(Exception e) {
                DeploymentLog.Write(e);
                throw;
            }
            return ret;
        }
    }
}
