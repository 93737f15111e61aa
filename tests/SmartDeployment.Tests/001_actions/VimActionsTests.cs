using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text.RegularExpressions;
using EvveVex.SmartDeployment.Actions.VasaProvider;
using EvveVex.SmartDeployment.Actions.Vim;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Vim;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using VimApi;
using Xunit;

namespace SmartDeployment.Tests.VimActions
{
    /// <summary>
    /// The vCenter and VASA provider actions against the in-memory vCenter of the VimApi stand-in, and a VASA provider's
    /// configuration service (https://localhost:port/dcsvasa/config/...) on loopback with the test CA's certificate.
    /// </summary>
    [Collection("vCenter")]
    public class VimActionsTests : IDisposable
    {
        private const string VCenter = "localhost:9443";
        private const string Admin = "administrator@vsphere.local";
        private const string Password = "Secret#1";
        private readonly InMemoryVCenter _vcenter = InMemoryVCenter.Start(VCenter);
        private readonly VasaProviderService _provider;

        public VimActionsTests()
        {
            _vcenter.AddUser(Admin, Password);
            _provider = new VasaProviderService(_vcenter);
        }

        public void Dispose()
        {
            _provider.Dispose();
            SmsProxy.DisconnectAll();
            VimProxy.DisconnectAll();
            _vcenter.Stop();
        }

        [Fact]
        public void Connection_LogsInAndReadsTheAboutInfo_WrongPasswordRefused()
        {
            Assert.Equal(ResultState.Passed, new VimConnectionPrerequisite { ComputerName = VCenter, Credential = new NetworkCredential(Admin, Password) }.Execute().State);

            var about = new GetVimAboutInfoInstallAction { ComputerName = VCenter, Credential = new NetworkCredential(Admin, Password) }.Execute();
            Assert.Equal(VimApiType.VirtualCenter, about.ApiType);
            Assert.Equal(new Version(8, 0, 2), about.Version);

            Assert.ThrowsAny<FaultException>(() => new VimConnectionPrerequisite { ComputerName = VCenter, Credential = new NetworkCredential(Admin, "wrong") }.Execute());
        }

        [Fact]
        public void RootEffectiveRole_IsTheCallersRoleOnTheRootFolder()
        {
            _vcenter.AddUser("operator@vsphere.local", "Operator#1", 2);

            var result = new GetVimRootEffectiveRoleInstallAction { ComputerName = VCenter, Credential = new NetworkCredential("operator@vsphere.local", "Operator#1") }.Execute();

            Assert.Equal(new[] { 2 }, result.EffectiveRole);
            Assert.Equal(ResultState.Passed, result.State);
        }

        [Fact]
        public void VasaProvider_ArrayRegisteredProviderRegisteredListedAndUnregistered()
        {
            var vcenter = new NetworkCredential(Admin, Password);
            Assert.Equal(ResultState.Passed, new RegisterStorageArrayInstallAction { StorageArrayHost = "ssy1.localdomain", VasaProviderHost = "localhost", Port = _provider.Port }.Execute().State);

            var registered = new VimRegisterVasaProviderAction
            {
                ComputerName = VCenter, Credential = vcenter, VasaProviderHost = "localhost", VasaProviderPort = _provider.Port, UserName = "dcsvasa", Password = "vasa"
            }.Execute();
            Assert.False(string.IsNullOrEmpty(registered.ProviderId));

            var providers = new GetVimVasaProvidersInfoInstallAction { ComputerName = VCenter, Credential = vcenter }.Execute().VasaProviders;
            var provider = Assert.Single(providers);
            Assert.Equal(registered.ProviderId, provider.ProviderId);
            Assert.Equal("localhost", provider.Host);
            Assert.Equal("5.0", provider.VasaVersion);
            Assert.True(provider.ActiveStatus);

            Assert.Equal(ResultState.Passed, new VimUnregisterVasaProviderAction { ComputerName = VCenter, Credential = vcenter, ProviderId = registered.ProviderId }.Execute().State);
            Assert.Empty(new GetVimVasaProvidersInfoInstallAction { ComputerName = VCenter, Credential = vcenter }.Execute().VasaProviders);
        }

        [Fact]
        public void VasaProvider_WithoutStorageArray_IsListedInactive()
        {
            var vcenter = new NetworkCredential(Admin, Password);
            new VimRegisterVasaProviderAction { ComputerName = VCenter, Credential = vcenter, VasaProviderHost = "localhost", VasaProviderPort = _provider.Port, UserName = "dcsvasa", Password = "vasa" }.Execute();

            Assert.False(Assert.Single(new GetVimVasaProvidersInfoInstallAction { ComputerName = VCenter, Credential = vcenter }.Execute().VasaProviders).ActiveStatus);
        }

        [Fact]
        public void VasaProviderSync_NodeSetIsReadBackBySyncCheck()
        {
            Assert.Empty(new IsSyncPossiblePrerequisite { ComputerName = "localhost", Port = _provider.Port }.Execute().NodeNames);

            Assert.Equal(ResultState.Passed, new SyncVasaProviderInstallAction { VasaProviderHost = "localhost", ExistingVasaProviderHost = "ssy1.localdomain", Port = _provider.Port }.Execute().State);

            Assert.Equal(new[] { "ssy1.localdomain" }, new IsSyncPossiblePrerequisite { ComputerName = "localhost", Port = _provider.Port }.Execute().NodeNames);
        }

        [Fact]
        public void RegisterVasaProvider_UnreachableProvider_Throws()
        {
            _provider.Dispose();

            Assert.ThrowsAny<Exception>(() => new VimRegisterVasaProviderAction
            {
                ComputerName = VCenter, Credential = new NetworkCredential(Admin, Password), VasaProviderHost = "localhost", VasaProviderPort = _provider.Port, UserName = "dcsvasa", Password = "vasa"
            }.Execute());
        }

        [Theory]
        [InlineData(null, "dcsvasa", "vasa", "VasaProviderHost")]
        [InlineData("localhost", " ", "vasa", "UserName")]
        [InlineData("localhost", "dcsvasa", "", "Password")]
        public void RegisterVasaProvider_MissingParameter_IsRefused(string host, string user, string password, string parameter)
        {
            var action = new VimRegisterVasaProviderAction { ComputerName = VCenter, VasaProviderHost = host, UserName = user, Password = password };

            Assert.Equal("Parameter: " + parameter, Assert.Throws<ActionParameterException>(() => action.ValidateParameters()).Message);
        }

        /// <summary>
        /// The configuration service of a VASA provider: its certificate and FQDN, the storage arrays it serves (which it
        /// reports to the vCenter at https://localhost:port/dcsvasa/metadata/version.xml) and the node it syncs with.
        /// </summary>
        private sealed class VasaProviderService : IDisposable
        {
            private readonly WebApplication _app;
            private readonly List<string> _arrays = new List<string>();
            private string _syncNode;

            public VasaProviderService(InMemoryVCenter vcenter)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Port = (ushort)((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();

                var certs = Path.Combine(AppContext.BaseDirectory, "certs");
                var certificate = X509Certificate2.CreateFromPemFile(Path.Combine(certs, "server.pem"), Path.Combine(certs, "server-key.pem"));
                var url = "https://localhost:" + Port + "/dcsvasa/metadata/version.xml";
                vcenter.AddVasaEndpoint(url, "EvveVex", "5.0");

                var builder = WebApplication.CreateSlimBuilder();
                builder.Logging.SetMinimumLevel(LogLevel.Warning);
                builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, Port, l => l.UseHttps(certificate)));
                _app = builder.Build();
                _app.MapGet("/dcsvasa/config/cert", () => Results.Text(
                    "<ProviderRegInfo xmlns=\"http://evvevex/vasa/2.0\"><CertString>" + certificate.ExportCertificatePem() + "</CertString><Fqdn>localhost</Fqdn></ProviderRegInfo>", "application/xml"));
                _app.MapPost("/dcsvasa/config/arrays", async (HttpRequest request) =>
                {
                    _arrays.Add(Regex.Match(await new StreamReader(request.Body).ReadToEndAsync(), "<Endpoints>(.*)</Endpoints>").Groups[1].Value);
                    vcenter.AddVasaEndpoint(url, "EvveVex", "5.0", _arrays.ToArray());
                    return Results.Ok();
                });
                _app.MapPost("/dcsvasa/config/syncnode", async (HttpRequest request) =>
                {
                    _syncNode = Regex.Match(await new StreamReader(request.Body).ReadToEndAsync(), "<ExistingNode>(.*)</ExistingNode>").Groups[1].Value;
                    return Results.Ok();
                });
                _app.MapGet("/dcsvasa/config/syncnode", () => Results.Text(
                    "<SyncNode xmlns=\"http://evvevex/vasa/2.0\">" + (_syncNode == null ? "" : "<ExistingNode>" + _syncNode + "</ExistingNode>") + "</SyncNode>", "application/xml"));
                _app.StartAsync().GetAwaiter().GetResult();
            }

            public ushort Port { get; }

            public void Dispose()
            {
                _app.StopAsync().GetAwaiter().GetResult();
            }
        }
    }
}
