using System;
using System.Data.SqlClient;
using System.Net;
using System.Net.Sockets;
using EvveVex.SmartDeployment.Actions.SqlServer;
using EvveVex.SmartDeployment.Common;
using Xunit;

namespace SmartDeployment.Tests.SqlServerActions
{
    /// <summary>
    /// The SQL Server actions. SQL Server can't be had here: the tests cover the parameters and a connection that fails.
    /// </summary>
    public class SqlServerActionsTests
    {
        [Fact]
        public void FailedConnection_IsThrownAsSqlException()
        {
            // A loopback port that accepts and closes at once: the pre-login fails without delay (a port that refuses
            // the connection makes SqlClient retry until its 15 s timeout).
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.BeginAcceptTcpClient(r => { try { listener.EndAcceptTcpClient(r).Close(); } catch (Exception) { } }, null);
            var action = new SqlServerConnectionPrerequisite { ComputerName = "127.0.0.1," + port, Credential = new NetworkCredential("sa", "pwd") };

            Assert.Throws<SqlException>(() => action.Execute());
            listener.Stop();
        }

        [Fact]
        public void DatabaseExists_WithoutDatabase_IsRefused()
        {
            var action = new DatabaseExistsPrerequisite { ComputerName = "127.0.0.1", Database = " " };

            Assert.Equal("Parameter: Database", Assert.Throws<ActionParameterException>(() => action.ValidateParameters()).Message);
        }
    }
}
