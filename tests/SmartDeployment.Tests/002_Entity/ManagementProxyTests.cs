using System;
using System.Net;
using EvveVex.SmartDeployment.Common.Management;
using Xunit;

namespace SmartDeployment.Tests.Management
{
    /// <summary>
    /// The WMI proxy as far as it runs without a Windows host.
    /// </summary>
    [Collection(Management.ManagementProxyCollection.Name)]
    public class ManagementProxyTests
    {
        [Fact]
        public void RegisterService_IsWhatConnectReturnsAndCannotBeRegisteredTwice()
        {
            var credential = new NetworkCredential("admin", "pwd");
            var token = ManagementProxy.RegisterService("host-r", credential, null);
            try
            {
                // a registered server is served from the cache (no WMI connection is made)
                Assert.Null(ManagementProxy.Connect("host-r", new NetworkCredential("admin", "pwd")));
                Assert.Throws<InvalidOperationException>(() => ManagementProxy.RegisterService("host-r", credential, null));
            }
            finally
            {
                ManagementProxy.UnregisterService(token);
            }
        }
    }

    /// <summary>
    /// ManagementProxy keeps its hosts in a static dictionary that is not safe across threads: the test classes that
    /// register hosts in it or connect through it run one after the other.
    /// </summary>
    [CollectionDefinition(Name)]
    public class ManagementProxyCollection
    {
        public const string Name = "ManagementProxy";
    }
}
