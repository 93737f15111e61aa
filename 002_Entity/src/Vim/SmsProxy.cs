/*
 * Opens SMS web-service sessions that ride on a vim login to the same server. Each ProxyClient
 * holds an SMS SOAP client plus a VimProxy client, and every SMS request it sends carries the vim
 * session value in a SOAP header. Calls that start long-running work (provider registration,
 * unregistration, reconnection and sync) return a task reference. The caller polls that task
 * through QuerySmsTaskInfo or WaitSmsTask and then reads it with QuerySmsTaskResult. The outer
 * class keeps a static list of all clients Connect has made, so DisconnectAll can shut them all
 * down; a client's Dispose shuts down just that one and removes it from the list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.ServiceModel;
using EvveVex.SmartDeployment.Common.Logging;
using VimApi;

namespace EvveVex.SmartDeployment.Common.Vim
{
    public class SmsProxy
    {
        /// <summary>
        /// Owns one SMS connection and the vim connection whose session authenticates it; both stay
        /// open until Dispose or SmsProxy.DisconnectAll.
        /// </summary>
        public class ProxyClient : IDisposable
        {
            /// <summary>
            /// Name of the SOAP header, in the empty namespace, that carries the vim session value
            /// on each SMS request.
            /// </summary>
            private const string SessionTag = "vcSessionCookie";
            private NetworkCredential _creds;

            private ManagedObjectReference _storageManager;

            /// <summary>
            /// Its own vim connection from VimProxy.Connect, separate from any other caller's, and
            /// also held in VimProxy's list.
            /// </summary>
            public VimProxy.ProxyClient VimProxyClient { get; private set; }

            public SmsPortTypeClient Client { get; private set; }

            public ManagedObjectReference StorageManager
            {
                get 
                {
                    // The first read costs one QueryStorageManager round trip; later reads return
                    // the stored reference for the lifetime of this client.
                    if (_storageManager == null)
                        _storageManager = QueryStorageManager();

                    return _storageManager;
                }
                private set
                {
                    // Null values and the current reference are ignored, so the setter can never
                    // clear the cached storage manager.
                    if (value != null && _storageManager != value)
                        _storageManager = value;
                }
            }

            /// <summary>
            /// Opens the SMS client before connecting to vim, and assigns Client and VimProxyClient
            /// only after both succeed.
            /// </summary>
            public ProxyClient(string server, NetworkCredential creds)
            {
                // Create a web service proxy for the SMS endpoint.
                // Build the URI to the SMS webservice.

                // Set up a binding for the SMS endpoint.

                // Allow cookies so that the session ID sent by the
                // SMS server remains valid.

                // Must use the Basic HTTP Binding security option.
                var smsBinding = new BasicHttpsBinding {AllowCookies = true};

                // Create an endpoint address for the SMS endpoint.
                // The address for the SMS endpoint is
                // https://ipAddress:port/sms/sdk.
                var smsEndpointAddress = new EndpointAddress("https://" + server + "/sms/sdk");

                // Create the web service proxy.
                var smsClient = new SmsPortTypeClient(smsBinding, smsEndpointAddress);

                // Open a persistent connection to the SMS server.
                smsClient.Open();

                // VimProxy.Connect logs in while constructing its client, so wrong credentials
                // make this constructor throw.
                VimProxyClient = VimProxy.Connect(server, creds);
                Client = smsClient;
                _creds = creds;
            }

            /// <summary>
            /// Starts a provider sync with no array id and returns the SMS task reference, which is
            /// not waited on here.
            /// </summary>
            public ManagedObjectReference SyncProvider(ManagedObjectReference provider)
            {
                ManagedObjectReference task;

                // Add the VC session ID to the header of the SMS request.
                using (var smsHeader = new OperationContextScope(Client.InnerChannel))
                {
                    // The header is added inside the scope because the scope makes this
                    // OperationContext current for the next call on Client's channel, and
                    // disposing the scope drops the header. Reading VimProxyClient.Session logs in
                    // again if no session value is held.
                    OperationContext.Current.OutgoingMessageHeaders.Add(System.ServiceModel.Channels.MessageHeader.CreateHeader(SessionTag, string.Empty, VimProxyClient.Session));

                    task = Client.VasaProviderSync_Task(provider, null);
                }
                return task;
            }

            /// <summary>
            /// Asks the SMS service instance for its storage manager; StorageManager calls this
            /// once and caches the answer, while direct calls always go to the server.
            /// </summary>
            public ManagedObjectReference QueryStorageManager()
            {
                ManagedObjectReference storageManager;

                // Add the VC session ID to the header of the SMS request.
                using (var smsHeader = new OperationContextScope(Client.InnerChannel))
                {
                    OperationContext.Current.OutgoingMessageHeaders.Add(System.ServiceModel.Channels.MessageHeader.CreateHeader(SessionTag, string.Empty, VimProxyClient.Session));

                    var serviceInstance = new ManagedObjectReference
                                              {
                                                  type = "SmsServiceInstance",
                                                  Value = "ServiceInstance"
                                              };

                    storageManager = Client.QueryStorageManager(serviceInstance);
                }
                return storageManager;
            }

            /// <summary>
            /// Same as SyncProvider, but passes the given array id to the sync.
            /// </summary>
            public ManagedObjectReference SyncArray(ManagedObjectReference provider, string arrayId)
            {
                ManagedObjectReference task;

                // Add the VC session ID to the header of the SMS request.
                using (var smsHeader = new OperationContextScope(Client.InnerChannel))
                {
                    OperationContext.Current.OutgoingMessageHeaders.Add(System.ServiceModel.Channels.MessageHeader.CreateHeader(SessionTag, string.Empty, VimProxyClient.Session));

                    task = Client.VasaProviderSync_Task(provider, arrayId);
                }
                return task;
            }

            /// <summary>
            /// Returns the registration task reference; the caller waits on it to learn the
            /// outcome.
            /// </summary>
            public ManagedObjectReference RegisterProvider(ManagedObjectReference storageManager, SmsProviderSpec provider)
            {
                ManagedObjectReference task;

                // Add the VC session ID to the header of the SMS request.
                using (var smsHeader = new OperationContextScope(Client.InnerChannel))
                {
                    OperationContext.Current.OutgoingMessageHeaders.Add(System.ServiceModel.Channels.MessageHeader.CreateHeader(SessionTag, string.Empty, VimProxyClient.Session));

                    task = Client.RegisterProvider_Task(storageManager, provider);
                }
                return task;
            }

            public ManagedObjectReference VasaProviderReconnect(ManagedObjectReference vasaProvider)
            {
                Trace.TraceInformation("VasaProviderReconnect");
                ManagedObjectReference result;

                // Add the VC session ID to the header of the SMS request.
                using (var smsHeader = new OperationContextScope(Client.InnerChannel))
                {
                    OperationContext.Current.OutgoingMessageHeaders.Add(System.ServiceModel.Channels.MessageHeader.CreateHeader(SessionTag, string.Empty, VimProxyClient.Session));

                    result = Client.VasaProviderReconnect_Task(vasaProvider);
                }
                return result;
            }

            /// <summary>
            /// Returns the unregistration task reference for the provider id under the given
            /// storage manager.
            /// </summary>
            public ManagedObjectReference UnregisterProvider(ManagedObjectReference storageManager, string providerId)
            {
                ManagedObjectReference result;

                // Add the VC session ID to the header of the SMS request.
                using (var smsHeader = new OperationContextScope(Client.InnerChannel))
                {
                    OperationContext.Current.OutgoingMessageHeaders.Add(System.ServiceModel.Channels.MessageHeader.CreateHeader(SessionTag, string.Empty, VimProxyClient.Session));

                    result = Client.UnregisterProvider_Task(storageManager, providerId);
                }
                return result;
            }

            public ManagedObjectReference[] QueryProvider(ManagedObjectReference storageManager)
            {
                ManagedObjectReference[] providers;

                // Add the VC session ID to the header of the SMS request.
                using (var smsHeader = new OperationContextScope(Client.InnerChannel))
                {
                    OperationContext.Current.OutgoingMessageHeaders.Add(System.ServiceModel.Channels.MessageHeader.CreateHeader(SessionTag, string.Empty, VimProxyClient.Session));

                    providers = Client.QueryProvider(storageManager);
                }
                return providers;
            }

            public SmsProviderInfo QueryProviderInfo(ManagedObjectReference smsProvider)
            {
                SmsProviderInfo providerInfo;

                // Add the VC session ID to the header of the SMS request.
                using (var smsHeader = new OperationContextScope(Client.InnerChannel))
                {
                    OperationContext.Current.OutgoingMessageHeaders.Add(System.ServiceModel.Channels.MessageHeader.CreateHeader(SessionTag, string.Empty, VimProxyClient.Session));

                    providerInfo = Client.QueryProviderInfo(smsProvider);
                }

                return providerInfo;
            }

            public SmsTaskInfo QuerySmsTaskInfo(ManagedObjectReference taskRef)
            {
                SmsTaskInfo taskInfo;

                // Add the VC session ID to the header of the SMS request.
                using (var smsHeader = new OperationContextScope(Client.InnerChannel))
                {
                    OperationContext.Current.OutgoingMessageHeaders.Add(System.ServiceModel.Channels.MessageHeader.CreateHeader(SessionTag, string.Empty, VimProxyClient.Session));

                    taskInfo = Client.QuerySmsTaskInfo(taskRef);
                }

                return taskInfo;
            }

            /// <summary>
            /// Returns the task's result as an untyped object, so the caller casts it to the type
            /// that task produces.
            /// </summary>
            public object QuerySmsTaskResult(ManagedObjectReference taskRef)
            {
                object result;

                // Add the VC session ID to the header of the SMS request.
                using (var smsHeader = new OperationContextScope(Client.InnerChannel))
                {
                    OperationContext.Current.OutgoingMessageHeaders.Add(System.ServiceModel.Channels.MessageHeader.CreateHeader(SessionTag, string.Empty, VimProxyClient.Session));

                    result = Client.QuerySmsTaskResult(taskRef);
                }

                return result;
            }

            /// <summary>
            /// Polls every ten seconds until the task leaves the running state or more than the
            /// timeout has passed. True means the task is no longer running, whether it succeeded
            /// or failed, so the caller must check taskInfo.state; false means it was still running
            /// at the last poll. Example with a 25-second timeout on a long task: it polls at about
            /// 10, 20 and 30 seconds, the third poll sees 30 &gt; 25, and the method returns false.
            /// </summary>
            public Boolean WaitSmsTask(ManagedObjectReference taskRef, TimeSpan timeout, out SmsTaskInfo taskInfo)
            {
                var started = DateTime.Now;

                do
                {
                    // The sleep comes before the first query, so even a finished task takes at
                    // least ten seconds to report.
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(10));
                    taskInfo = QuerySmsTaskInfo(taskRef);
                } while (taskInfo.state.Equals("running", StringComparison.OrdinalIgnoreCase) &&
                         DateTime.Now - started <= timeout);

                return !taskInfo.state.Equals("running", StringComparison.OrdinalIgnoreCase);
            }

            public StorageArray[] QueryStorageArray()
            {
                StorageArray[] arrays;

                // Add the VC session ID to the header of the SMS request.
                using (var smsHeader = new OperationContextScope(Client.InnerChannel))
                {
                    OperationContext.Current.OutgoingMessageHeaders.Add(System.ServiceModel.Channels.MessageHeader.CreateHeader(SessionTag, string.Empty, VimProxyClient.Session));

                    // On first use, StorageManager runs QueryStorageManager here; that call opens
                    // and closes its own nested scope before QueryArray is sent with this scope's
                    // header.
                    arrays = Client.QueryArray(StorageManager, null);
                }
                return arrays;
            }

            #region IDisposable Members

            /// <summary>
            /// Closes the SMS client, logs the vim session out and closes the vim client, in that
            /// order. Any exception is logged as a warning and skips the remaining steps, but the
            /// client is still removed from ProxyCache. VimProxyClient.Dispose is not called, so
            /// that vim client stays in VimProxy's list.
            /// </summary>
            public void Dispose()
            {
                try
                {
                    Client.Dispose();
                    VimProxyClient.Client.Logout(VimProxyClient.ServiceContent.sessionManager);
                    VimProxyClient.Client.Dispose();
                }
                catch (Exception ex)
                {
                    DeploymentLog.Write(ex, LogEntryType.Warning);
                }
                ProxyCache.Remove(this);
            }
            #endregion IDisposable Members
        }

        /// <summary>
        /// A list, not a keyed cache: each Connect adds a new client even for the same server and
        /// credentials, and Dispose removes one by reference.
        /// </summary>
        private static readonly IList<ProxyClient> ProxyCache = new List<ProxyClient>();

        public static ProxyClient Connect(string server, NetworkCredential credential)
        {
            // always create a new connection
            GetToken(server, credential);

            ProxyClient proxy = null;
            // The constructor connects and logs in, so a failure here throws before anything is
            // added to ProxyCache.
            proxy = new ProxyClient(server, credential);
            ProxyCache.Add(proxy);
            return proxy;
        }

        /// <summary>
        /// Repeats Dispose's steps rather than calling Dispose, because Dispose removes from
        /// ProxyCache and would break this foreach. Each client's failure is logged and the loop
        /// moves on, so one bad connection does not stop the rest.
        /// </summary>
        public static void DisconnectAll()
        {
            foreach (var serverProxy in ProxyCache)
            {
                try
                {
                    serverProxy.Client.Dispose();
                    serverProxy.VimProxyClient.Client.Logout(serverProxy.VimProxyClient.ServiceContent.sessionManager);
                    serverProxy.VimProxyClient.Client.Dispose();
                }
                catch (Exception ex)
                {
                    DeploymentLog.Write(ex, LogEntryType.Warning);
                }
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
