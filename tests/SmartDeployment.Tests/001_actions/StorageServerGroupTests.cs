using System;
using System.Linq;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Actions.Update;
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Common.Entity;
using Xunit;
using static SmartDeployment.Tests.StorageServerActions.StorageServerGroup;

namespace SmartDeployment.Tests.StorageServerActions
{
    /// <summary>
    /// The server group: a server added to the pair, group and server settings, clients, the configuration backup and
    /// the support bundle.
    /// </summary>
    [Collection(ProxmoxSDK.ProxmoxServerCollection.Name)]
    public class StorageServerGroupTests
    {
        [Fact]
        public void Adds_a_server_to_the_group_once()
        {
            using (var group = new StorageServerGroup())
            {
                var partner = group.Address + "-3";
                var other = StorageServer.Start(new StorageServerSetup { UserName = Admin.UserName, Password = Admin.Password, Servers = new[] { new ServerSetup { HostName = partner } } });
                try
                {
                    var check = new PairPrerequisite { ComputerName = group.Address, Credential = Admin, Partner = partner };
                    Assert.NotEqual(ResultState.Passed, check.Execute().State);

                    Assert.Equal(ResultState.Passed, new PairInstallAction { ComputerName = group.Address, Credential = Admin, Partner = partner }.Execute().State);

                    var result = check.Execute();
                    Assert.Equal(ResultState.Passed, result.State);
                    Assert.Equal(new[] { group.Server1, group.Server2, partner }, result.ActualPartnerList.OrderBy(h => h));
                    Assert.Equal(ResultState.Passed, new PairInstallAction { ComputerName = group.Address, Credential = Admin, Partner = partner }.Execute().State);
                    Assert.Equal(3, group.Proxy.GetServers().Length);

                    // a partner no server answers for
                    Assert.ThrowsAny<Exception>(() => new PairInstallAction { ComputerName = group.Address, Credential = Admin, Partner = group.Address + "-9" }.Execute());
                }
                finally
                {
                    other.Stop();
                }
            }
        }

        [Fact]
        public void Sets_the_cache_of_a_server_and_the_recovery_speed_of_the_group()
        {
            using (var group = new StorageServerGroup())
            {
                var cache = new DataSize(16 * GB);
                var check = new ServerCachePrerequisite { ComputerName = group.Address, Credential = Admin, CacheSize = cache };
                Assert.NotEqual(ResultState.Passed, check.Execute().State);

                Assert.Equal(ResultState.Passed, new ServerCacheInstallAction { ComputerName = group.Address, Credential = Admin, ServerName = group.Server1, CacheSize = cache }.Execute().State);

                check.ServerName = group.Server1;
                Assert.Equal(ResultState.Passed, check.Execute().State);
                check.ServerName = group.Server2;
                Assert.NotEqual(ResultState.Passed, check.Execute().State);

                var alias = group.Proxy.GetServerGroups().Single().Alias;
                Assert.Equal(ResultState.Passed, new RecoverySpeedInstallAction { ComputerName = group.Address, Credential = Admin, Speed = 3 }.Execute().State);
                var serverGroup = group.Proxy.GetServerGroups().Single();
                Assert.Equal(3u, serverGroup.RecoverySpeed);
                Assert.Equal(RecoverySpeedInstallAction.SelfHealingDelaySeconds, serverGroup.SelfHealingDelay);
                Assert.Equal(alias, serverGroup.Alias);
            }
        }

        [Fact]
        public void Registers_a_client_and_sets_its_preferred_server_and_a_server_hypervisor_host()
        {
            using (var group = new StorageServerGroup())
            {
                var client = new RegisterClientInstallAction { ComputerName = group.Address, Credential = Admin, Name = "esx1" }.Execute().Client;
                var server = group.Server(group.Server2);

                Assert.Equal(ResultState.Passed, new ClientPreferredServerInstallAction { ComputerName = group.Address, Credential = Admin, ClientId = client.Id, ServerId = server.Id }.Execute().State);
                Assert.Equal(ResultState.Passed, new HypervisorHostInstallAction { ComputerName = group.Address, Credential = Admin, ServerId = server.Id, ClientId = client.Id }.Execute().State);

                var stored = group.Proxy.GetClients().Single();
                Assert.Equal(PathPolicy.Single, stored.PathPolicy);
                Assert.Equal(new[] { server.Id }, stored.PreferredServerIds);
                Assert.Equal(client.Id, group.Server(group.Server2).HypervisorHostId);
                Assert.ThrowsAny<Exception>(() => new ClientPreferredServerInstallAction { ComputerName = group.Address, Credential = Admin, ClientId = "none", ServerId = server.Id }.Execute());
            }
        }

        [Fact]
        public void Backs_up_the_configuration_and_collects_the_support_bundle_with_the_rights_to()
        {
            using (var group = new StorageServerGroup())
            {
                Assert.Equal(ResultState.Passed, new BackupInstallAction { ComputerName = group.Address, Credential = Admin }.Execute().State);
                Assert.Equal(ResultState.Passed, new CollectSupportBundleInstallAction { ComputerName = group.Address, Credential = Admin }.Execute().State);
                Assert.All(group.Proxy.GetServers(), s => Assert.Equal(SupportServiceState.Off, s.SupportState));

                // a user without a role may read the group but not collect its bundle
                group.Proxy.CreateUser(DcsAdmin.UserName);
                Assert.ThrowsAny<Exception>(() => new CollectSupportBundleInstallAction { ComputerName = group.Address, Credential = DcsAdmin }.Execute());
            }
        }
    }
}
