using System;
using System.Data.SqlClient;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.SqlServer;

namespace EvveVex.SmartDeployment.Actions.SqlServer {
    /// <summary>
    /// Represents a database exists prerequisite result.
    /// </summary>
    public class DatabaseExistsResult : SqlServerPrerequisiteResult { }

    /// <summary>
    /// Checks whether a database exists.
    /// </summary>
    public class DatabaseExistsPrerequisite : SqlServerPrerequisite<DatabaseExistsResult> {
        /// <summary>
        /// Gets or sets the database name to check.
        /// </summary>
        public String Database { get; set; }

        /// <summary>
        /// Validates action parameters. 
        /// </summary>
        /// <returns>Returns true if validation succeeds.</returns>
        /// <exception cref="ActionParameterException">The exception will thrown if non valid parameter is input.</exception>
        public override Boolean ValidateParameters() {
            // The base result is returned only when Database is also set. A validation failure is
            // logged and rethrown, so callers see the exception rather than false.
            var ret = base.ValidateParameters();
            try {

                if(string.IsNullOrWhiteSpace(Database)) {
                    throw new ActionParameterException("Parameter: Database");
                }

                return ret;
            } catch(Exception e) {
                DeploymentLog.Write(e);
                throw;
            }
        }

        /// <summary>
        /// Checks if the database exists.
        /// </summary>
        /// <returns>Returns the action result.</returns>
        public override DatabaseExistsResult Execute() {
            // When base.Execute returns null, a new result is used. State is never set to failure
            // here, so a missing database leaves the state as the base or default left it.
            var ret = base.Execute() ?? new DatabaseExistsResult();
            try {
                var proxy = SqlServerProxy.Connect(ComputerName, Credential);
                // DB_ID returns NULL for a name that matches no database. The name is bound as a
                // parameter, not joined into the SQL text.
                using(var command = new SqlCommand($"SELECT DB_ID(@database_name)", proxy.DataItem)) {
                    command.Parameters.AddWithValue($@"@database_name", Database);
                    var value = command.ExecuteScalar();
                    // The query always returns one row, so a missing database shows as DBNull
                    // rather than null.
                    if(value != DBNull.Value) ret.State = ResultState.Success;
                }
            } catch(Exception e) {
                DeploymentLog.Write(e);
                throw;
            }
            return ret;
        }
    }
}
