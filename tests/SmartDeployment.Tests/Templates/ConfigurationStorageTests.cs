using System.Linq;
using System.Net;
using EvveVex.Integrations.Common.Models.Infrastructure;
using EvveVex.SmartDeployment.Templates.ProxmoxGuestOS;
using Xunit;
namespace SmartDeployment.Tests.Templates
{
    /// <summary>
    /// The configuration is stored with the template (004's storable text): Cluster.CloneConfiguration copies it so.
    /// </summary>
    public class ConfigurationStorageTests
    {
        [Fact]
        public void A_cloned_configuration_keeps_its_values_hosts_networks_and_connection()
        {
            var c = new ProxmoxGuestOsDeploymentConfiguration
            {
                CpuCount = 3, TimeZoneId = "UTC", AutoCreatePool = true, WindowsVersion = EvveVex.SmartDeployment.Actions.GuestOs.KnownWindowsVersion.Server2022,
                Hypervisors = new[] { new ProxmoxHostConfiguration { Id = "pve1", Name = "pve1", ComputerName = "A", CpuCount = 4, TargetVMStorageDevice = new VMDiskStorageDrive("pve1", "lvm") } },
                Networks = new[] { new NetworkConfiguration { Name = "M", Network = IPAddress.Parse("10.0.0.0"), Cidr = 8, DnsServers = new[] { IPAddress.Parse("1.1.1.1") } } },
                ClusterConnection = new EvveVex.SmartDeployment.Templates.Config.StorableConnectionData { Host = "h" }
            };
            var d = (ProxmoxGuestOsDeploymentConfiguration)c.Clone();
            Assert.Equal((3, "UTC", true, "pve1", "lvm", 4, "1.1.1.1", "h"), (d.CpuCount, d.TimeZoneId, d.AutoCreatePool, d.Hypervisors[0].TargetVMStorageDevice.HypervisorId, d.Hypervisors[0].VMStorage, d.Hypervisors[0].CpuCount, d.Networks[0].DnsServers[0].ToString(), d.ClusterConnection.Host));
            Assert.Equal(c.WindowsVersion, d.WindowsVersion);
        }
    }
}
