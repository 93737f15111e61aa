using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Xml;
using EvveVex.SmartDeployment.Common.Logging;
using VimApi;

namespace EvveVex.SmartDeployment.Common.Vim
{
    public class VimProxy
    {
        public class ProxyClient : IDisposable
        {
            private const string NotAuthenticatedFaultElementName = "NotAuthenticatedFault";
            private const string SessionTag = "vmware_soap_session";
            private NetworkCredential _creds;

            private ServiceContent _serviceContent;
            private UserSession _userSession;
            private string _session;

            public UserSession UserSession
            {
                get
                {
                    var session = Session;
                    return _userSession;
                }
                private set
                {
                    if (value != null && _userSession != value)
                        _userSession = value;
                }
            }

            public VimPortTypeClient Client { get; private set; }

            public ServiceContent ServiceContent
            {
                get
                {
                    if (_serviceContent == null)
                        _serviceContent = RetrieveServiceContent(); 

                    return _serviceContent;
                }
                private set
                {
                    if (value != null && _serviceContent != value)
                        _serviceContent = value;
                }
            }

            public string Session
            {
                get
                {
                    if (_session == null)
                    {
                        Login(ServiceContent.sessionManager, _creds, null);
                        return _session;
                    }

                    return _session;
                }
                private set
                {
                    if (value != null && _session != value)
                        _session = value;
                }
            }

            public ProxyClient(string server, NetworkCredential creds)
            {
                // Create a web service proxy for the VC endpoint.
                // Build the URI to the VC webservice.

                // Force use of TLS1.1 and TLS1.2
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                // Set up a binding for the VC endpoint. 
                // Allow cookies so that the session ID sent by the
                // VC web service remains valid.
                // Must use the Basic HTTP Binding security option.
                var vimBinding = new BasicHttpsBinding {AllowCookies = true};

                // Create an endpoint address for the VC endpoint.
                // The address for the VC endpoint is
                // https://server/sdk/vimService.
                var vimEndpointAddress = new EndpointAddress("https://" + server + "/sdk/vimService");

                // Create the web service proxy.
                var vimClient = new VimPortTypeClient(vimBinding, vimEndpointAddress);
                
                // Open a persistent connection to the VC Host(also known as VC server).
                vimClient.Open();
                Client = vimClient;

                _creds = creds; //keep credentials

                // Login to VC host (also known as VC server)
                Login(ServiceContent.sessionManager, _creds, null);                
            }

            /// <summary>
            /// method for retrieving initial service content
            /// </summary>
            public ServiceContent RetrieveServiceContent()
            {
                var serviceInstance = new ManagedObjectReference
                {
                    type = "ServiceInstance",
                    Value = "ServiceInstance"
                };
                return Client.RetrieveServiceContent(serviceInstance);
            }

            /// <summary>
            /// method to login to service based on vim session.
            /// </summary>
            /// <param name="sessionManager">The session manager.</param>
            /// <param name="credentials">The credentials.</param>
            /// <param name="locale">The locale.</param>
            private void Login(ManagedObjectReference sessionManager, NetworkCredential credentials, string locale)
            {
                using (var vimHeader = new OperationContextScope(Client.InnerChannel))
                {
                    UserSession = Client.Login(sessionManager, credentials.UserName, credentials.Password, locale);
                    var cookieString =
                        OperationContext.Current.IncomingMessageProperties[
                            System.ServiceModel.Channels.HttpResponseMessageProperty.Name] as
                        System.ServiceModel.Channels.HttpResponseMessageProperty;
                    var cookieToken = cookieString.Headers["Set-Cookie"].Split(new[] { ';' });
                    var sessionCookie =
                        cookieToken.First(
                            c =>
                            c.IndexOf(SessionTag, StringComparison.OrdinalIgnoreCase) != -1);

                    Session = sessionCookie.Split(new[] {'='})[1];
                }
            }

            /// <summary>
            /// the following method checks whether the session is active on the server.
            /// </summary>
            /// <param name="sessionManager">The session manager.</param>
            /// <param name="sessionId">The session id.</param>
            /// <param name="userName">  Name of the user.</param>
            private bool SessionIsActive(ManagedObjectReference sessionManager, string sessionId, string userName)
            {
                var audit = false;

                try
                {
                    audit = Client.SessionIsActive(ServiceContent.sessionManager, sessionId, userName);
                }
                catch (FaultException ex)
                {
                    if (!NotAuthenticatedFaultElementName.Equals(GetDetailElementName(ex), StringComparison.OrdinalIgnoreCase))
                        throw;
                }

                return audit;
            }

            private static string GetDetailElementName(FaultException e)
            {
                var result = "";

                // Create a message from the fault and get the fault details.
                try
                {
                    var msg = e.CreateMessageFault();
                    if (msg.HasDetail)
                    {
                        result = msg.GetDetail<XmlElement>().Name;
                    }
                }
                catch (Exception)
                {
                    result = "";
                }

                return result;
            }

            #region IDisposable Members

            public void Dispose()
            {
                try
                {
                    Client.Logout(ServiceContent.sessionManager);
                    Client.Dispose();
                }
                catch (Exception ex)
                {
                    DeploymentLog.Write(ex, LogEntryType.Warning);
                }
                ProxyCache.Remove(this);
            }

            #endregion IDisposable Members
        }
        private static readonly IList<ProxyClient> ProxyCache = new List<ProxyClient>();

        public static ProxyClient Connect(string server, NetworkCredential credential)
        {
            // always create a new connection
            GetToken(server, credential);

            ProxyClient proxy = null;
            proxy = new ProxyClient(server, credential);
            ProxyCache.Add(proxy);
            return proxy;
        }

        public static void DisconnectAll()
        {
            foreach (var serverProxy in ProxyCache)
            {
                try
                {
                    serverProxy.Client.Logout(serverProxy.ServiceContent.sessionManager);
                    serverProxy.Client.Dispose();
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
