using System;
using System.Linq;
using System.Net;
using EvveVex.Integrations.Common.Core;
using EvveVex.Integrations.Common.Models.Infrastructure;
using EvveVex.SmartDeployment.Templates.Helpers;
using EvveVex.SmartDeployment.Templates.ProxmoxGuestOS;
using Xunit;

namespace SmartDeployment.Tests.Templates
{
    /// <summary>
    /// The configuration rules, by the names the wizard's sections filter <c>Validate()</c> on.
    /// </summary>
    public class ConfigurationValidationTests
    {
        /// <summary>
        /// A configuration of one node, as the query and the wizard's sections leave it, that passes every rule.
        /// </summary>
        private static ProxmoxGuestOsDeploymentConfiguration Valid()
        {
            return new ProxmoxGuestOsDeploymentConfiguration
            {
                Hypervisors = new[]
                {
                    new ProxmoxHostConfiguration
                    {
                        Id = "pve1", Name = "pve1", ComputerName = "SSY-PVE1", CpuCount = 8, RamSizeMb = 16384,
                        TargetVMStorageDevice = new VMDiskStorageDrive("pve1", "local-lvm"), TargetISOStorageDevice = new ISODiskStorageDrive("pve1", "local")
                    }
                },
                VMStorages = new[] { new StorageConfiguration { HypervisorId = "pve1", Name = "local-lvm", AvailableSize = 200L << 30 } },
                ISOStorages = new[] { new StorageConfiguration { HypervisorId = "pve1", Name = "local", AvailableSize = 50L << 30 } },
                AvailableDisks = new[] { new DiskConfiguration { HypervisorId = "pve1", Name = "/dev/sdb", Size = 1L << 40 } },
                NetworkBridges = new[] { new NetworkBridgeConfiguration { HypervisorId = "pve1", Id = "vmbr0", Name = "vmbr0" } },
                Networks = new[] { new NetworkConfiguration { Name = "Management", NetworkType = NetworkType.Management, Network = IPAddress.Parse("192.0.2.0"), Cidr = 24 } },
                NetworkBindings = new[] { new NetworkBinding { HypervisorId = "pve1", NetworkName = "Management", NetworkBridgeId = "vmbr0" } },
                CpuCount = 4, RamSizeMb = 8192, DiskMaxSizeBytes = 100UL << 30, TimeZoneId = "UTC", LanguagePackTag = "en-US",
                AdministratorPassword = "Passw0rd!".ToSecureString(), DcsAdminPassword = "Passw0rd!".ToSecureString(),
                AutoCreatePool = true,
                PoolSettings = new[] { new PoolConfiguration { HostName = "pve1", MaxTier = 1, StorageDevices = { new PoolStorageDeviceItem { Name = "/dev/sdb", Tier = 1, IsSelected = true } } } }
            };
        }

        [Theory]
        [InlineData("none", "")]
        [InlineData("no host", "Hypervisors")]
        [InlineData("no ISO storage", "Hypervisors")]
        [InlineData("disk larger than the storage", "AvailableStorage")]
        [InlineData("storage without VM disks", "AvailableStorage")]
        [InlineData("more CPUs than the node", "CpuCount")]
        [InlineData("more memory than the node", "RamSizeMb")]
        [InlineData("no disk size", "DiskMaxSizeBytes")]
        [InlineData("no time zone", "TimeZoneId")]
        [InlineData("unknown language", "LanguagePackTag")]
        [InlineData("simple password", "AdministratorPassword")]
        [InlineData("no storage server password", "DcsAdminPassword")]
        [InlineData("pool without disks", "AutoCreatePool")]
        [InlineData("bad VM name", "ComputerName")]
        [InlineData("two management networks", "NetworkSettingsTag")]
        [InlineData("network without a bridge", "NetworkSettingsTag")]
        [InlineData("fixed address outside the network", "NetworkSettingsTag")]
        [InlineData("no pool disk chosen", "PoolSettingsTag")]
        [InlineData("tier above the pool's", "PoolSettingsTag")]
        public void Each_rule_reports_under_the_name_its_section_reads(string change, string name)
        {
            var config = Valid();
            var host = config.Hypervisors[0];
            switch (change)
            {
                case "no host": config.Hypervisors = new ProxmoxHostConfiguration[0]; config.PoolSettings = null; break;
                case "no ISO storage": host.TargetISOStorageDevice = null; break;
                case "disk larger than the storage": config.DiskMaxSizeBytes = 300UL << 30; break;
                case "storage without VM disks": host.TargetVMStorageDevice = new VMDiskStorageDrive("pve1", "vmdata"); break;
                case "more CPUs than the node": config.CpuCount = 9; break;
                case "more memory than the node": config.RamSizeMb = 32768; break;
                case "no disk size": config.DiskMaxSizeBytes = 0; break;
                case "no time zone": config.TimeZoneId = null; break;
                case "unknown language": config.LanguagePackTag = "xx-XX"; break;
                case "simple password": config.AdministratorPassword = "password".ToSecureString(); break;
                case "no storage server password": config.DcsAdminPassword = null; break;
                case "pool without disks": config.AvailableDisks = new DiskConfiguration[0]; break;
                case "bad VM name": host.ComputerName = "SSY_PVE1.example"; break;
                case "two management networks": config.Networks = config.Networks.Concat(new[] { new NetworkConfiguration { Name = "Second", NetworkType = NetworkType.Management } }).ToArray(); break;
                case "network without a bridge": config.NetworkBindings = new NetworkBinding[0]; break;
                case "fixed address outside the network": config.CustomPorts = new[] { new CustomPortConfiguration { HypervisorId = "pve1", NetworkName = "Management", UseExpertMode = true, IpAddress = IPAddress.Parse("198.51.100.7") } }; break;
                case "no pool disk chosen": config.PoolSettings[0].StorageDevices[0].IsSelected = false; break;
                case "tier above the pool's": config.PoolSettings[0].StorageDevices[0].Tier = 2; break;
            }

            Assert.Equal(name, string.Join(",", config.Validate().Select(r => r.Name).Distinct()));
        }

        [Theory]
        [InlineData("Passw0rd", true)]
        [InlineData("passw0rd!", true)]
        [InlineData("password1", false)]
        [InlineData("Pa0!", false)]
        public void Passwords_need_eight_characters_of_three_kinds(string password, bool accepted)
        {
            Assert.Equal(accepted, Validator.CheckPassword(password, out var message));
            Assert.Equal(accepted, message == string.Empty);
        }

        [Fact]
        public void A_new_name_takes_the_first_free_number()
        {
            Assert.Equal("vmbr2", NetworkName.GetNextName(new[] { "vmbr0", "VMBR1", "vmbr3" }, "vmbr"));
        }
    }
}
