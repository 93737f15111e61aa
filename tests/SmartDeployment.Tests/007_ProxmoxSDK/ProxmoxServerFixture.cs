using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using ProxmoxVE.Server;
using Xunit;

namespace SmartDeployment.Tests.ProxmoxSDK
{
    /// <summary>
    /// Runs the Proxmox VE API stand-in (stubs/ProxmoxVE.Server) on https://127.0.0.1:8006 over the cluster in
    /// proxmox-cluster.json. Port 8006 is fixed, so every test that talks to it joins the one collection below.
    /// </summary>
    public class ProxmoxServerFixture : IDisposable
    {
        public const string User = "root@pam";
        public const string Password = "test-password";
        public const string Node = "localhost";

        private static readonly string DefaultCluster = Path.Combine(AppContext.BaseDirectory, "007_ProxmoxSDK", "proxmox-cluster.json");

        private WebApplication _server;

        public ProxmoxServerFixture()
        {
            _server = ProxmoxServer.Start(Cluster.Load(DefaultCluster));
        }

        /// <summary>
        /// Serves a fresh cluster from <paramref name="dataFile"/> (null: the default one) in place of the running one.
        /// </summary>
        public Cluster Serve(string dataFile)
        {
            var cluster = Cluster.Load(dataFile ?? DefaultCluster);
            _server.StopAsync().GetAwaiter().GetResult();
            _server = ProxmoxServer.Start(cluster);
            return cluster;
        }

        public void Dispose()
        {
            _server.StopAsync().GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// The tests of the Proxmox VE API stand-in, and those that share what the template tests here use too: a storage
    /// server through 002's ServiceProxy (its static connection cache is not safe across threads) and the node shell.
    /// </summary>
    [CollectionDefinition(Name)]
    public class ProxmoxServerCollection : ICollectionFixture<ProxmoxServerFixture>
    {
        public const string Name = "Proxmox VE API stand-in";
    }
}
