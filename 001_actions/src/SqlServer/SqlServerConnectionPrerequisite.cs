using System;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.SqlServer;

namespace EvveVex.SmartDeployment.Actions.SqlServer {
    /// <summary>
    /// Represents a SQL Server connection prerequisite result.
    /// </summary>
    public class SqlServerConnectionResult : SqlServerPrerequisiteResult { }

    /// <summary>
    /// Checks whether the installation account can connect to the target SQL Server instance.
    /// </summary>
    public class SqlServerConnectionPrerequisite : SqlServerPrerequisite<SqlServerConnectionResult> {
        /// <summary>
        /// Checks the connection to the target SQL Server instance.
        /// </summary>
        /// <returns>Returns the action result.</returns>
        public override SqlServerConnectionResult Execute() {
            var ret = base.Execute() ?? new SqlServerConnectionResult();
            try {
                // Connecting is the whole check, and the returned proxy is not used. If Connect
                // throws, the exception is logged and rethrown, so Success is set only after a
                // connection succeeds.
                SqlServerProxy.Connect(ComputerName, Credential);
                ret.State = ResultState.Success;
            } catch(Exception e) {
                DeploymentLog.Write(e);
                throw;
            }
            return ret;
        }
    }
}
