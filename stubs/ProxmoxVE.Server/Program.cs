// Stand-in for the Proxmox VE REST API, run by hand: serves https://127.0.0.1:8006/api2/json from a data file.
//   dotnet run --project stubs/ProxmoxVE.Server [-- <data file>]   (default: cluster.json beside this file)
// Point the Proxmox client at it with the address 127.0.0.1 or localhost; stubs/ProxmoxVE.Server/setup.sh makes the
// machine trust the placeholder test CA that signed its certificate.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

namespace ProxmoxVE.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string dataFile = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(AppContext.BaseDirectory, "cluster.json");
            WebApplication app = ProxmoxServer.Start(Cluster.Load(dataFile));
            Console.WriteLine($"Proxmox VE API stand-in on https://127.0.0.1:{ProxmoxServer.Port}/api2/json, data from {dataFile}. Ctrl+C stops it.");
            app.WaitForShutdown();
        }
    }
}
