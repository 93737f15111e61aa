/*
 * Caches one virtualization management service per server and credential pair. Each service is
 * built on the first Connect with the credential's user name and secure password, and reused for
 * matching later calls. DisconnectAll disposes every cached service and clears the static
 * dictionary.
 */
using System.Collections.Generic;
using System.Net;
using EvveVex.Integrations.Common.Management;

namespace EvveVex.SmartDeployment.Common.Management
{
    public class VirtualizationManagementProxy
    {
        /// <summary>
        /// Keyed by GetToken's hash; PublicProxy.DisconnectAll does not reach this cache, so it is
        /// cleared only through DisconnectAll here.
        /// </summary>
        private static readonly IDictionary<int, IVirtualizationManagementService> ProxyCache = new Dictionary<int, IVirtualizationManagementService>();

        public static IVirtualizationManagementService Connect(string server, NetworkCredential credential)
        {
            IVirtualizationManagementService proxy;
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

            // A null credential passes a null user name and a null password to the service
            // constructor.
            proxy = new VirtualizationManagementService(server, username, password);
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
            // A null credential keys on the server text alone.
            var data = string.Format("{0}{1}", server, "0xFF");
            if (credential != null)
                data += string.Format("{0}{1}", credential.UserName, credential.Password);
            return data.GetHashCode();
        }
    }
}
