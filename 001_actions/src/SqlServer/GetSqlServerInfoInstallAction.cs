using System;
using System.Data.SqlClient;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.SqlServer;

namespace EvveVex.SmartDeployment.Actions.SqlServer {
    /// <summary>
    /// Represents a SQL Server install action result.
    /// </summary>
    public class GetSqlServerAboutInfoInstallResult : SqlServerActionResult {
        /// <summary>
        /// Gets or sets the SQL server version.
        /// </summary>
        public Version Version { get; set; }
    }
	
    /// <summary>
    /// Retrieves SQL Server information.
    /// </summary>
    public class GetSqlServerInfoInstallAction : SqlServerAction<GetSqlServerAboutInfoInstallResult> {
        /// <summary>
        /// Connects to the target computer and reads the SQL server information.
        /// </summary>
        /// <returns>Returns the action result.</returns>
        public override GetSqlServerAboutInfoInstallResult Execute() {
            var ret = base.Execute() ?? new GetSqlServerAboutInfoInstallResult();
            try {
                var proxy = SqlServerProxy.Connect(ComputerName, Credential);
                var serverVersion = proxy.DataItem.ServerVersion;
                // ServerVersion has the form major.minor.build, so it parses directly. For
                // example, "15.00.2000" gives Major 15, Minor 0, Build 2000. A string that cannot
                // be parsed throws, and the exception is logged and rethrown before State is set.
                ret.Version = new Version(serverVersion);
                ret.State = ResultState.Success;
            } catch(Exception e) {
                DeploymentLog.Write(e);
                throw;
            }
            return ret;
        }
    }
}
