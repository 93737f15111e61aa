/*
 * Caches one management service per server and credential pair in a static dictionary keyed by
 * GetToken's hash. Connect returns the cached service or builds and caches a new one.
 * RegisterService lets a caller place its own service under a key ahead of time, so later Connect
 * calls with that server and credential get it. DisconnectAll disposes every cached service,
 * registered ones included, and clears the cache.
 */
using System;
using System.Collections.Generic;
using System.Net;
using EvveVex.Integrations.Common.Management;

namespace EvveVex.SmartDeployment.Common.Management
{
    public class ManagementProxy
    {
        private static readonly IDictionary<int, IEvveVexManagementService> ProxyCache = new Dictionary<int, IEvveVexManagementService>();

        /// <summary>
        /// Throws InvalidOperationException when the key is already taken, whether by Connect or by
        /// an earlier registration; the returned token is what UnregisterService expects.
        /// </summary>
        public static int RegisterService(string server, NetworkCredential credential, IEvveVexManagementService service)
        {
            var token = GetToken(server, credential);
            if (ProxyCache.ContainsKey(token))
                throw new InvalidOperationException(string.Format("Server {0} already registered.", server));

            ProxyCache.Add(token, service);
            return token;
        }

        public static void UnregisterService(int token)
        {
            // Only drops the entry: the service is not disposed, and an unknown token is ignored.
            ProxyCache.Remove(token);
        }

        public static IEvveVexManagementService Connect(string server)
        {
            return Connect(server, null);
        }

        public static IEvveVexManagementService Connect(string server, NetworkCredential credential)
        {
            IEvveVexManagementService proxy;
            var token = GetToken(server, credential);
            if (ProxyCache.TryGetValue(token, out proxy))
                return proxy;

            string username = null;
            System.Security.SecureString password = null;
            if (credential != null)
            {
                username = credential.UserName;
                password = credential.SecurePassword;
            }

            proxy = new EvveVexManagementService(server, username, password);
            ProxyCache.Add(token, proxy);
            return proxy;
        }

        public static void DisconnectAll()
        {
            foreach (var serverProxy in ProxyCache.Values)
            {
                serverProxy.Dispose();
            }
            ProxyCache.Clear();
        }

        private static int GetToken(string server, NetworkCredential credential)
        {
            var data = string.Format("{0}{1}", server, "0xFF");
            if (credential != null)
                data += string.Format("{0}{1}", credential.UserName, credential.Password);
            return data.GetHashCode();
        }
    }
}
