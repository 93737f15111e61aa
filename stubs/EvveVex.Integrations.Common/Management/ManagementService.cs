// Stand-in for EvveVex.Integrations.Common.Management.ManagementService (maker's shared library):
// a connection to one WMI namespace of a server, over the real System.Management.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security;
using EvveVex.Integrations.Common.Management.root.CIMV2;

namespace EvveVex.Integrations.Common.Management
{
    /// <summary>
    /// A connection to one WMI namespace of a (local or remote) server.
    /// </summary>
    public class ManagementService : IManagementService
    {
        private const string TypedClassesNamespace = "EvveVex.Integrations.Common.Management.";
        private readonly Dictionary<string, ManagementScope> _scopes = new Dictionary<string, ManagementScope>(StringComparer.OrdinalIgnoreCase);
        private ManagementScope _scope;

        /// <summary>
        /// Prepares a connection to <c>\\server\namespacePath</c>; it is opened on first use.
        /// </summary>
        /// <param name="server">Server name or address; null or empty for the local machine.</param>
        /// <param name="user">User name; null for the current account.</param>
        /// <param name="password">Password of <paramref name="user"/>.</param>
        /// <param name="namespacePath">WMI namespace, e.g. root\cimv2.</param>
        public ManagementService(string server, string user, SecureString password, string namespacePath)
        {
            if (string.IsNullOrEmpty(namespacePath))
                throw new ArgumentNullException("namespacePath");

            Server = string.IsNullOrEmpty(server) ? "." : server;
            NamespacePath = namespacePath;
            Options = new ConnectionOptions
            {
                Impersonation = ImpersonationLevel.Impersonate,
                Authentication = AuthenticationLevel.PacketPrivacy,
                EnablePrivileges = true
            };
            // WMI refuses credentials for a local connection
            if (!string.IsNullOrEmpty(user) && !IsLocal(Server))
            {
                Options.Username = user;
                Options.SecurePassword = password;
            }
        }

        /// <summary>
        /// Gets the server the service talks to ("." for the local machine).
        /// </summary>
        public string Server { get; private set; }

        /// <summary>
        /// Gets the WMI namespace.
        /// </summary>
        public string NamespacePath { get; private set; }

        /// <summary>
        /// Gets the connection options.
        /// </summary>
        protected ConnectionOptions Options { get; private set; }

        /// <summary>
        /// Gets the connected scope, connecting on first use.
        /// </summary>
        public ManagementScope Scope
        {
            get
            {
                if (_scope == null)
                {
                    var scope = new ManagementScope(string.Format(@"\\{0}\{1}", Server, NamespacePath), Options);
                    scope.Connect();
                    _scope = scope;
                }
                return _scope;
            }
        }

        /// <summary>
        /// Gets whether the service's WMI namespace exists on the server.
        /// </summary>
        public bool IsInstalled
        {
            get
            {
                try
                {
                    return Scope.IsConnected;
                }
                catch (ManagementException ex)
                {
                    if (ex.ErrorCode == ManagementStatus.InvalidNamespace)
                        return false;
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns a connected scope of another WMI namespace of the same server, with the same account.
        /// </summary>
        protected ManagementScope GetScope(string namespacePath)
        {
            if (string.Equals(namespacePath, NamespacePath, StringComparison.OrdinalIgnoreCase))
                return Scope;

            ManagementScope scope;
            if (!_scopes.TryGetValue(namespacePath, out scope))
            {
                scope = new ManagementScope(string.Format(@"\\{0}\{1}", Server, namespacePath), Options);
                scope.Connect();
                _scopes[namespacePath] = scope;
            }
            return scope;
        }

        #region :: Typed WMI classes ::

        /// <inheritdoc />
        public IEnumerable<T> GetInstances<T>() where T : WmiObject
        {
            return GetInstances<T>(null);
        }

        /// <inheritdoc />
        public IEnumerable<T> GetInstances<T>(string condition) where T : WmiObject
        {
            var wql = "SELECT * FROM " + typeof(T).Name + (string.IsNullOrEmpty(condition) ? string.Empty : " WHERE " + condition);
            return Wrap<T>(wql);
        }

        /// <inheritdoc />
        public IEnumerable<T> GetAssociators<T>(string path) where T : WmiObject
        {
            return Wrap<T>(string.Format("ASSOCIATORS OF {{{0}}} WHERE ResultClass = {1}", path, typeof(T).Name));
        }

        /// <inheritdoc />
        public T CreateInstance<T>() where T : WmiObject
        {
            using (var wmiClass = new ManagementClass(GetScope(WmiNamespaceOf(typeof(T))), new ManagementPath(typeof(T).Name), null))
            {
                return Wrap<T>(wmiClass.CreateInstance());
            }
        }

        /// <summary>
        /// The WMI namespace of a typed class: its C# namespace below EvveVex.Integrations.Common.Management
        /// (e.g. root.virtualization.v2 is root\virtualization\v2).
        /// </summary>
        public static string WmiNamespaceOf(Type type)
        {
            if (type.Namespace == null || !type.Namespace.StartsWith(TypedClassesNamespace + "root.", StringComparison.Ordinal))
                throw new ArgumentException(string.Format("{0} is not a typed WMI class.", type.FullName), "type");
            return type.Namespace.Substring(TypedClassesNamespace.Length).Replace('.', '\\');
        }

        private IEnumerable<T> Wrap<T>(string wql) where T : WmiObject
        {
            using (var searcher = new ManagementObjectSearcher(GetScope(WmiNamespaceOf(typeof(T))), new ObjectQuery(wql)))
            {
                return searcher.Get().Cast<ManagementBaseObject>().Select(Wrap<T>).ToList();
            }
        }

        /// <summary>
        /// Wraps a WMI object in a typed class.
        /// </summary>
        protected static T Wrap<T>(ManagementBaseObject wmiObject) where T : WmiObject
        {
            return (T)Activator.CreateInstance(typeof(T), wmiObject);
        }

        #endregion

        /// <summary>
        /// Escapes a value for a WQL string literal (backslashes and quotes).
        /// </summary>
        public static string EscapeParam(string value)
        {
            if (value == null)
                return null;
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("'", "\\'");
        }

        /// <summary>
        /// Runs a WQL query in the scope.
        /// </summary>
        protected ManagementObjectCollection Query(string wql)
        {
            using (var searcher = new ManagementObjectSearcher(Scope, new ObjectQuery(wql)))
            {
                return searcher.Get();
            }
        }

        /// <summary>
        /// Gets a WMI class of the scope, to call its static methods.
        /// </summary>
        protected ManagementClass GetClass(string className)
        {
            return new ManagementClass(Scope, new ManagementPath(className), null);
        }

        private static bool IsLocal(string server)
        {
            return server == "." || string.Equals(server, "localhost", StringComparison.OrdinalIgnoreCase)
                || string.Equals(server, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
        }

        #region IDisposable Members

        /// <summary>
        /// Drops the connection.
        /// </summary>
        public void Dispose()
        {
            _scope = null;
            _scopes.Clear();
        }

        #endregion
    }
}
