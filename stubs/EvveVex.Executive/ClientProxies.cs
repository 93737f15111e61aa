// Stand-in for the client proxies of the storage server's SDK (EvveVex.Executive.ClientProxies): the service agent
// that connects a storage services proxy to a storage server group, here the in-memory StorageServer.
using System;
using System.Net;
using System.ServiceModel;

namespace EvveVex.Executive.ClientProxies
{
    /// <summary>
    /// Opens the service of a storage server group.
    /// </summary>
    public interface IProxyConnector
    {
        IAsyncStorageServices Connect(string netAddress, NetworkCredential credential);
    }

    /// <summary>
    /// The synchronous services of a storage server group.
    /// </summary>
    public interface IStorageServices : IVersionService, IAuthorizationService
    {
    }

    /// <summary>
    /// A connection to a storage server group through a storage services proxy.
    /// </summary>
    public interface IBaseServiceAgent<out T> : IDisposable where T : BaseStorageServicesProxy
    {
        T StorageProxy { get; }

        VersionData ServiceVersion { get; }

        void Connect(string netAddress, NetworkCredential credential);

        void Disconnect();
    }

    /// <summary>
    /// The base of storage services proxies: holds the service of the connected server group.
    /// </summary>
    public abstract class BaseStorageServicesProxy
    {
        private readonly IProxyConnector _connector;

        protected BaseStorageServicesProxy() : this(new StorageServerConnector())
        {
        }

        protected BaseStorageServicesProxy(IProxyConnector connector)
        {
            _connector = connector;
        }

        public IAsyncStorageServices Service { get; private set; }

        public bool IsConnected => Service is StorageSession session ? session.IsOpen : Service != null;

        public VersionData GetVersion()
        {
            return Service.EndGetVersion(Service.BeginGetVersion(null, null));
        }

        internal void Open(string netAddress, NetworkCredential credential)
        {
            Close();
            Service = _connector.Connect(netAddress, credential);
        }

        internal void Close()
        {
            (Service as StorageSession)?.Close();
        }
    }

    /// <summary>
    /// Connects to the in-memory storage server group that answers on the address.
    /// </summary>
    public class StorageServerConnector : IProxyConnector
    {
        public IAsyncStorageServices Connect(string netAddress, NetworkCredential credential)
        {
            var server = StorageServer.Find(netAddress) ??
                         throw new EndpointNotFoundException($"No storage server answers on '{netAddress}'.");
            return server.Login(credential);
        }
    }

    public static class ServiceProxyUtilities
    {
        /// <summary>
        /// Creates an agent with a new, not yet connected, storage services proxy.
        /// </summary>
        public static IBaseServiceAgent<T> CreateServiceAgent<T>() where T : BaseStorageServicesProxy, new()
        {
            return new ServiceAgent<T>(new T());
        }

        private sealed class ServiceAgent<T> : IBaseServiceAgent<T> where T : BaseStorageServicesProxy
        {
            public ServiceAgent(T proxy)
            {
                StorageProxy = proxy;
            }

            public T StorageProxy { get; }

            public VersionData ServiceVersion => StorageProxy.GetVersion();

            public void Connect(string netAddress, NetworkCredential credential) => StorageProxy.Open(netAddress, credential);

            public void Disconnect() => StorageProxy.Close();

            public void Dispose() => StorageProxy.Close();
        }
    }
}
