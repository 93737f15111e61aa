// Part of the VimApi stand-in: an in-memory vCenter (vim25 sessions and property collector, SMS storage manager with
// VASA providers, storage arrays and tasks) that serves the calls of VimPortTypeClient and SmsPortTypeClient.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;

namespace VimApi
{
    /// <summary>
    /// An in-memory vCenter reachable at https://address/sdk/vimService and https://address/sms/sdk.
    /// </summary>
    public class InMemoryVCenter
    {
        private static readonly Dictionary<string, InMemoryVCenter> Servers = new Dictionary<string, InMemoryVCenter>(StringComparer.OrdinalIgnoreCase);

        private readonly object _sync = new object();
        private readonly Dictionary<string, Tuple<string, int[]>> _accounts = new Dictionary<string, Tuple<string, int[]>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, UserSession> _sessions = new Dictionary<string, UserSession>();
        private readonly Dictionary<string, VasaEndpoint> _endpoints = new Dictionary<string, VasaEndpoint>(StringComparer.OrdinalIgnoreCase);
        private readonly List<VasaProviderInfo> _providers = new List<VasaProviderInfo>();
        private readonly Dictionary<string, SmsTaskInfo> _tasks = new Dictionary<string, SmsTaskInfo>();
        private readonly ServiceContent _content;
        private readonly ManagedObjectReference _storageManager = Mor("SmsStorageManager", "SmsStorageManager");
        private int _nextId;

        private InMemoryVCenter(string authority)
        {
            Authority = authority;
            _content = new ServiceContent
            {
                about = new AboutInfo { fullName = "In-memory vCenter 8.0.2", version = "8.0.2", build = "1", apiType = "VirtualCenter", apiVersion = "8.0.2.0" },
                rootFolder = Mor("Folder", "group-d1"),
                propertyCollector = Mor("PropertyCollector", "propertyCollector"),
                sessionManager = Mor("SessionManager", "SessionManager")
            };
        }

        /// <summary>
        /// Gets the host[:port] the server answers at.
        /// </summary>
        public string Authority { get; private set; }

        #region :: Set-up ::

        /// <summary>
        /// Starts (or returns the running) in-memory vCenter at an address (host or host:port).
        /// </summary>
        public static InMemoryVCenter Start(string address)
        {
            var authority = new Uri("https://" + address).Authority;
            lock (Servers)
            {
                InMemoryVCenter server;
                if (!Servers.TryGetValue(authority, out server))
                    Servers[authority] = server = new InMemoryVCenter(authority);
                return server;
            }
        }

        /// <summary>
        /// Stops the server; calls to its address fail from then on.
        /// </summary>
        public void Stop()
        {
            lock (Servers)
                Servers.Remove(Authority);
        }

        /// <summary>
        /// Adds an account that can log in, with its effective role ids on the root folder (default: administrator, -1).
        /// </summary>
        public void AddUser(string userName, string password, params int[] effectiveRole)
        {
            lock (_sync)
                _accounts[userName] = Tuple.Create(password, effectiveRole.Length == 0 ? new[] { -1 } : effectiveRole);
        }

        /// <summary>
        /// Makes a VASA provider reachable from the vCenter at the URL, serving the given storage arrays
        /// (calling it again replaces what the provider reports; sync the provider to see it).
        /// </summary>
        public void AddVasaEndpoint(string url, string @namespace, string vasaVersion, params string[] arrayIds)
        {
            lock (_sync)
                _endpoints[url] = new VasaEndpoint { Namespace = @namespace, VasaVersion = vasaVersion, ArrayIds = arrayIds };
        }

        internal static InMemoryVCenter Find(string authority)
        {
            lock (Servers)
            {
                InMemoryVCenter server;
                return Servers.TryGetValue(authority, out server) ? server : null;
            }
        }

        #endregion

        #region :: Calls ::

        /// <summary>
        /// One call as it arrives from a client.
        /// </summary>
        internal class Call
        {
            public string Service;
            public string Operation;
            public object[] Parameters;
            public string SessionCookie;
            public string SessionHeader;
            public string SetCookie;
        }

        /// <summary>
        /// A fault the server answers with.
        /// </summary>
        internal class FaultError : Exception
        {
            public FaultError(MethodFault fault, string message)
                : base(message)
            {
                Fault = fault;
            }

            public MethodFault Fault { get; private set; }
        }

        internal object Invoke(Call call)
        {
            lock (_sync)
            {
                if (string.Equals(call.Service, "/sdk/vimService", StringComparison.OrdinalIgnoreCase))
                    return InvokeVim(call);
                if (string.Equals(call.Service, "/sms/sdk", StringComparison.OrdinalIgnoreCase))
                    return InvokeSms(call);
            }
            throw new EndpointNotFoundException(string.Format("There was no endpoint listening at https://{0}{1}.", Authority, call.Service));
        }

        private object InvokeVim(Call call)
        {
            var p = call.Parameters;
            switch (call.Operation)
            {
                case "RetrieveServiceContent":
                    Expect(p[0], "ServiceInstance", "ServiceInstance");
                    return _content;
                case "Login":
                    return Login(call, (string)p[1], (string)p[2], (string)p[3]);
            }

            var caller = Caller(call.SessionCookie);
            switch (call.Operation)
            {
                case "SessionIsActive":
                    Expect(p[0], _content.sessionManager);
                    UserSession session;
                    return _sessions.TryGetValue((string)p[1] ?? string.Empty, out session)
                        && string.Equals(session.userName, (string)p[2], StringComparison.OrdinalIgnoreCase);
                case "Logout":
                    Expect(p[0], _content.sessionManager);
                    _sessions.Remove(caller.key);
                    return null;
                case "RetrieveProperties":
                    Expect(p[0], _content.propertyCollector);
                    return RetrieveProperties(caller, (PropertyFilterSpec[])p[1]);
                case "CancelTask":
                    var task = FindTask(p[0]);
                    if (task.state == "running" || task.state == "queued")
                        Finish(task, null, new RequestCanceled(), "The task was canceled by a user.");
                    return null;
            }
            throw new FaultError(new InvalidArgument(), "Unknown operation " + call.Operation + ".");
        }

        private UserSession Login(Call call, string userName, string password, string locale)
        {
            Expect(call.Parameters[0], _content.sessionManager);
            Tuple<string, int[]> account;
            if (userName == null || !_accounts.TryGetValue(userName, out account) || account.Item1 != password)
                throw new FaultError(new InvalidLogin(), "Cannot complete login due to an incorrect user name or password.");

            var session = new UserSession { key = Guid.NewGuid().ToString("N"), userName = userName, locale = locale ?? "en", loginTime = DateTime.UtcNow };
            _sessions[session.key] = session;
            call.SetCookie = "vmware_soap_session=" + session.key + "; Path=/; HttpOnly; Secure";
            return session;
        }

        private ObjectContent[] RetrieveProperties(UserSession caller, PropertyFilterSpec[] specs)
        {
            var contents = new List<ObjectContent>();
            foreach (var spec in specs ?? new PropertyFilterSpec[0])
            {
                foreach (var objectSpec in spec.objectSet ?? new ObjectSpec[0])
                {
                    Expect(objectSpec.obj, _content.rootFolder);
                    var found = new List<DynamicProperty>();
                    var missing = new List<MissingProperty>();
                    foreach (var path in (spec.propSet ?? new PropertySpec[0]).Where(s => s.type == objectSpec.obj.type).SelectMany(s => s.pathSet ?? new string[0]))
                    {
                        if (path == "effectiveRole")
                            found.Add(new DynamicProperty { name = path, val = (int[])_accounts[caller.userName].Item2.Clone() });
                        else if (path == "name")
                            found.Add(new DynamicProperty { name = path, val = "Datacenters" });
                        else
                            missing.Add(new MissingProperty { path = path, fault = new LocalizedMethodFault { fault = new InvalidProperty(), localizedMessage = "Invalid property " + path + "." } });
                    }
                    contents.Add(new ObjectContent { obj = objectSpec.obj, propSet = found.ToArray(), missingSet = missing.ToArray() });
                }
            }
            return contents.ToArray();
        }

        private object InvokeSms(Call call)
        {
            if (call.SessionHeader == null || !_sessions.ContainsKey(call.SessionHeader))
                throw new FaultError(new NotAuthenticated(), "The session is not authenticated.");

            var p = call.Parameters;
            switch (call.Operation)
            {
                case "QueryStorageManager":
                    Expect(p[0], "SmsServiceInstance", "ServiceInstance");
                    return _storageManager;
                case "RegisterProvider_Task":
                    Expect(p[0], _storageManager);
                    var spec = p[1] as VasaProviderSpec;
                    return RunTask(() => Register(spec));
                case "UnregisterProvider_Task":
                    Expect(p[0], _storageManager);
                    var uid = (string)p[1];
                    return RunTask(() => Unregister(uid));
                case "QueryProvider":
                    Expect(p[0], _storageManager);
                    return _providers.Select(x => Mor("VasaProvider", x.uid)).ToArray();
                case "QueryProviderInfo":
                    return Copy(FindProvider(p[0]));
                case "VasaProviderSync_Task":
                    var syncProvider = FindProvider(p[0]);
                    var arrayId = (string)p[1];
                    return RunTask(() => Sync(syncProvider, arrayId));
                case "VasaProviderReconnect_Task":
                    var provider = FindProvider(p[0]);
                    return RunTask(() => { Reach(provider); provider.status = "online"; return null; });
                case "QuerySmsTaskInfo":
                    var task = FindTask(p[0]);
                    return new SmsTaskInfo { key = task.key, task = task.task, state = task.state, result = task.result, error = task.error, startTime = task.startTime, completionTime = task.completionTime };
                case "QuerySmsTaskResult":
                    return FindTask(p[0]).result;
                case "QueryArray":
                    Expect(p[0], _storageManager);
                    var ids = (string[])p[1];
                    return _providers.Where(x => ids == null || ids.Contains(x.uid))
                        .SelectMany(x => x.relatedStorageArray.Select(a => new { x, a.arrayId }))
                        .GroupBy(x => x.arrayId)
                        .Select(g => new StorageArray { uuid = g.Key, name = g.Key, vendorId = g.First().x.@namespace, provider = g.Select(x => x.x.uid).ToArray() })
                        .ToArray();
            }
            throw new FaultError(new InvalidArgument(), "Unknown operation " + call.Operation + ".");
        }

        #endregion

        #region :: VASA providers ::

        private object Register(VasaProviderSpec spec)
        {
            if (spec == null || string.IsNullOrEmpty(spec.url) || string.IsNullOrEmpty(spec.name))
                throw new FaultError(new InvalidArgument(), "A VASA provider needs a name and a URL.");
            if (_providers.Any(x => string.Equals(x.url, spec.url, StringComparison.OrdinalIgnoreCase)))
                throw new FaultError(new AlreadyExists(), "A provider with URL " + spec.url + " is already registered.");

            var provider = new VasaProviderInfo { uid = Guid.NewGuid().ToString(), name = spec.name, description = spec.description, url = spec.url };
            var endpoint = Reach(provider);
            provider.@namespace = endpoint.Namespace;
            provider.vasaVersion = endpoint.VasaVersion;
            provider.status = "online";
            _providers.Add(provider);
            Sync(provider, null);
            return Mor("VasaProvider", provider.uid);
        }

        private object Unregister(string uid)
        {
            if (_providers.RemoveAll(x => x.uid == uid) == 0)
                throw new FaultError(new NotFound(), "Provider " + uid + " is not registered.");
            return null;
        }

        private object Sync(VasaProviderInfo provider, string arrayId)
        {
            var endpoint = Reach(provider);
            if (arrayId != null && !endpoint.ArrayIds.Contains(arrayId))
                throw new FaultError(new InvalidArgument(), "The provider does not serve array " + arrayId + ".");

            var others = (provider.relatedStorageArray ?? new RelatedStorageArray[0]).Where(a => arrayId != null && a.arrayId != arrayId);
            var synced = endpoint.ArrayIds.Where(a => arrayId == null || a == arrayId).Select(a => new RelatedStorageArray { arrayId = a, active = true });
            provider.relatedStorageArray = others.Concat(synced).ToArray();
            provider.lastSyncTime = DateTime.UtcNow.ToString("o");
            return null;
        }

        private VasaEndpoint Reach(VasaProviderInfo provider)
        {
            VasaEndpoint endpoint;
            if (!_endpoints.TryGetValue(provider.url, out endpoint))
            {
                provider.status = "offline";
                throw new FaultError(new ProviderConnectionFailed(), "Could not connect to the VASA provider at " + provider.url + ".");
            }
            return endpoint;
        }

        private VasaProviderInfo FindProvider(object mor)
        {
            var reference = mor as ManagedObjectReference;
            var provider = reference == null ? null : _providers.FirstOrDefault(x => reference.type == "VasaProvider" && x.uid == reference.Value);
            if (provider == null)
                throw new FaultError(new ManagedObjectNotFound(), "The provider has been deleted or has not been completely created.");
            return provider;
        }

        private static VasaProviderInfo Copy(VasaProviderInfo x)
        {
            return new VasaProviderInfo
            {
                uid = x.uid, name = x.name, description = x.description, url = x.url, @namespace = x.@namespace, vasaVersion = x.vasaVersion,
                status = x.status, lastSyncTime = x.lastSyncTime,
                relatedStorageArray = x.relatedStorageArray.Select(a => new RelatedStorageArray { arrayId = a.arrayId, active = a.active }).ToArray()
            };
        }

        private class VasaEndpoint
        {
            public string Namespace;
            public string VasaVersion;
            public string[] ArrayIds;
        }

        #endregion

        #region :: Tasks ::

        /// <summary>
        /// Starts a task that does the work in the background and ends in success (with its result) or error (with its fault).
        /// </summary>
        private ManagedObjectReference RunTask(Func<object> work)
        {
            var task = new SmsTaskInfo { key = "SmsTask-" + (++_nextId), state = "running", startTime = DateTime.UtcNow };
            task.task = Mor("SmsTask", task.key);
            _tasks[task.key] = task;

            Task.Run(() =>
            {
                lock (_sync)
                {
                    if (task.state != "running")
                        return;
                    try
                    {
                        Finish(task, work(), null, null);
                    }
                    catch (FaultError e)
                    {
                        Finish(task, null, e.Fault, e.Message);
                    }
                }
            });
            return task.task;
        }

        private static void Finish(SmsTaskInfo task, object result, MethodFault fault, string message)
        {
            task.state = fault == null ? "success" : "error";
            task.result = result;
            task.error = fault == null ? null : new LocalizedMethodFault { fault = fault, localizedMessage = message };
            task.completionTime = DateTime.UtcNow;
        }

        private SmsTaskInfo FindTask(object mor)
        {
            var reference = mor as ManagedObjectReference;
            SmsTaskInfo task;
            if (reference == null || reference.type != "SmsTask" || !_tasks.TryGetValue(reference.Value, out task))
                throw new FaultError(new ManagedObjectNotFound(), "The task has been deleted or has not been completely created.");
            return task;
        }

        #endregion

        #region :: Helpers ::

        private UserSession Caller(string cookie)
        {
            UserSession session;
            if (cookie == null || !_sessions.TryGetValue(cookie, out session))
                throw new FaultError(new NotAuthenticated(), "The session is not authenticated.");
            return session;
        }

        private static void Expect(object mor, ManagedObjectReference expected)
        {
            Expect(mor, expected.type, expected.Value);
        }

        private static void Expect(object mor, string type, string value)
        {
            var reference = mor as ManagedObjectReference;
            if (reference == null || reference.type != type || reference.Value != value)
                throw new FaultError(new ManagedObjectNotFound(), "The object has already been deleted or has not been completely created.");
        }

        private static ManagedObjectReference Mor(string type, string value)
        {
            return new ManagedObjectReference { type = type, Value = value };
        }

        #endregion
    }
}
