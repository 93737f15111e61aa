using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using EvveVex.SmartDeployment.Common.Vim;
using VimApi;
using Xunit;

namespace SmartDeployment.Tests.Vim
{
    [Collection("vCenter")]
    public class SmsProxyTests : IDisposable
    {
        private const string Server = "localhost:9443";
        private const string ProviderUrl = "https://ssy1.localdomain:8443/dcsvasa/metadata/version.xml";
        private readonly NetworkCredential _credential = new NetworkCredential("administrator@vsphere.local", "Secret#1");
        private readonly InMemoryVCenter _vcenter = InMemoryVCenter.Start(Server);

        public SmsProxyTests()
        {
            _vcenter.AddUser(_credential.UserName, _credential.Password);
            _vcenter.AddVasaEndpoint(ProviderUrl, "EvveVex", "5.0", "array-1");
        }

        public void Dispose()
        {
            SmsProxy.DisconnectAll();
            VimProxy.DisconnectAll();
            _vcenter.Stop();
        }

        [Fact]
        public void Provider_RegisteredSyncedReconnectedQueriedAndUnregistered()
        {
            var sms = SmsProxy.Connect(Server, _credential);
            var storageManager = sms.QueryStorageManager();

            var task = sms.RegisterProvider(storageManager, new VasaProviderSpec { name = "ssy1", url = ProviderUrl, username = "admin", password = "pwd" });
            SmsTaskInfo info;
            Assert.True(sms.WaitSmsTask(task, TimeSpan.FromSeconds(60), out info));
            Assert.Equal("success", info.state);
            var provider = (ManagedObjectReference)info.result;
            var providerInfo = Assert.IsType<VasaProviderInfo>(sms.QueryProviderInfo(provider));
            Assert.Equal("EvveVex", providerInfo.@namespace);
            Assert.Equal(new[] { "array-1" }, sms.QueryStorageArray().Select(a => a.uuid));

            _vcenter.AddVasaEndpoint(ProviderUrl, "EvveVex", "5.0", "array-1", "array-2");
            Assert.Equal("success", Finish(sms, sms.SyncProvider(provider)).state);
            Assert.Equal(new[] { "array-1", "array-2" }, sms.QueryStorageArray().Select(a => a.uuid).OrderBy(a => a));
            Assert.Equal("success", Finish(sms, sms.SyncArray(provider, "array-2")).state);
            Assert.Equal("error", Finish(sms, sms.SyncArray(provider, "array-3")).state);
            Assert.Equal("success", Finish(sms, sms.VasaProviderReconnect(provider)).state);

            Assert.Equal("success", Finish(sms, sms.UnregisterProvider(storageManager, providerInfo.uid)).state);
            Assert.Empty(sms.QueryProvider(storageManager));
        }

        /// <summary>
        /// Polls the task until it has ended (SmsProxy.WaitSmsTask waits 10 s before its first look).
        /// </summary>
        private static SmsTaskInfo Finish(SmsProxy.ProxyClient sms, ManagedObjectReference task)
        {
            var watch = Stopwatch.StartNew();
            SmsTaskInfo info;
            while ((info = sms.QuerySmsTaskInfo(task)).state == "running" && watch.Elapsed < TimeSpan.FromSeconds(10))
                System.Threading.Thread.Sleep(20);
            return info;
        }
    }
}
