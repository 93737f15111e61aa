using System;
using System.Net;
using EvveVex.SmartDeployment.Common.Vim;
using VimApi;
using Xunit;

namespace SmartDeployment.Tests.Vim
{
    [Collection("vCenter")]
    public class VimProxyTests : IDisposable
    {
        private const string Server = "localhost:9443";
        private const string User = "administrator@vsphere.local";
        private const string Password = "Secret#1";
        private readonly InMemoryVCenter _vcenter = InMemoryVCenter.Start(Server);

        public VimProxyTests()
        {
            _vcenter.AddUser(User, Password);
        }

        public void Dispose()
        {
            VimProxy.DisconnectAll();
            _vcenter.Stop();
        }

        [Fact]
        public void Connect_LogsInAndDisconnectLogsOut()
        {
            var first = VimProxy.Connect(Server, new NetworkCredential(User, Password));
            var session = first.Session;

            Assert.Equal(User, first.UserSession.userName);
            Assert.True(first.Client.SessionIsActive(first.ServiceContent.sessionManager, session, User));

            VimProxy.DisconnectAll();
            var second = VimProxy.Connect(Server, new NetworkCredential(User, Password));

            Assert.NotEqual(session, second.Session);
            Assert.False(second.Client.SessionIsActive(second.ServiceContent.sessionManager, session, User));

            // Disposing one proxy logs out its own session only.
            var third = VimProxy.Connect(Server, new NetworkCredential(User, Password));
            third.Dispose();
            Assert.True(second.Client.SessionIsActive(second.ServiceContent.sessionManager, second.Session, User));
            Assert.False(second.Client.SessionIsActive(second.ServiceContent.sessionManager, third.Session, User));
        }
    }
}
