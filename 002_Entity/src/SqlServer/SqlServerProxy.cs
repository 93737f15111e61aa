/*
 * Opens and caches one SQL Server connection per address and credential pair, each wrapped in an
 * SqlServerProxy built around the open SqlConnection. Connect reuses a cached proxy for a matching
 * key. Otherwise it builds a connection string, opens the connection and caches it. DisconnectAll
 * closes and disposes every connection and clears the cache.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Security;
using EvveVex.Integrations.Common.Pattern;

namespace EvveVex.SmartDeployment.Common.SqlServer
{
    public class SqlServerProxy : Container<SqlConnection>
    {
        private static readonly IDictionary<int, SqlServerProxy> ProxyCache = new Dictionary<int, SqlServerProxy>();

        public SqlServerProxy(SqlConnection sqlConnection)
            : base(sqlConnection)
        {
        }

        public static SqlServerProxy Connect(string address, NetworkCredential credential)
        {
            SqlServerProxy proxy;
            var token = GetToken(address, credential);
            if (ProxyCache.TryGetValue(token, out proxy))
                return proxy;

            // Windows integrated security is the default; it stays on when the credential is null
            // or its user name is blank or whitespace.
            var builder = new SqlConnectionStringBuilder {DataSource = address, IntegratedSecurity = true};
            SqlCredential adoNetCred = null;
            if (credential != null && !string.IsNullOrWhiteSpace(credential.UserName))
            {
                // disable integrated security
                builder.IntegratedSecurity = false;
                // SqlCredential needs a read-only SecureString; copying first leaves the caller's
                // credential password writable.
                var securePassword = credential.SecurePassword.Copy();
                securePassword.MakeReadOnly();
                adoNetCred = new SqlCredential(credential.UserName, securePassword);
            }
            var sqlConnection = new SqlConnection(builder.ConnectionString, adoNetCred);
            // The connection is opened before caching, so a failed Open throws without leaving an
            // entry in ProxyCache.
            sqlConnection.Open();
            proxy = new SqlServerProxy(sqlConnection);
            ProxyCache.Add(token, proxy);
            return proxy;
        }

        public static void DisconnectAll()
        {
            foreach (var serverProxy in ProxyCache.Values)
            {
                serverProxy.DataItem.Close();
                serverProxy.DataItem.Dispose();
            }
            ProxyCache.Clear();
        }

        private static int GetToken(string address, NetworkCredential credential)
        {
            var data = string.Format("{0}{1}", address, "0xFF");
            if (credential != null)
                data += string.Format("{0}{1}", credential.UserName, credential.Password);
            return data.GetHashCode();
        }
    }
}
