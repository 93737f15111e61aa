using System;
using System.Linq;
using System.Threading;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Actions.Update;
using EvveVex.SmartDeployment.Common.Entity;
using Xunit;
using static SmartDeployment.Tests.StorageServerActions.StorageServerGroup;

namespace SmartDeployment.Tests.StorageServerActions
{
    /// <summary>
    /// The checks of the asynchronous replications of a group to a partner group.
    /// </summary>
    [Collection(ProxmoxSDK.ProxmoxServerCollection.Name)]
    public class StorageServerReplicationTests
    {
        private static string CreateDisk(StorageServerGroup group)
        {
            new PoolInstallAction { ComputerName = group.Address, Credential = Admin }.Execute();
            return new DiskInstallAction { ComputerName = group.Address, Credential = Admin, Name = "replicated", Size = new DataSize(10 * GB), ServerName = group.Server1 }.Execute().DiskId;
        }

        [Fact]
        public void A_replication_is_healthy_once_initialized()
        {
            using (var group = new StorageServerGroup(operationMilliseconds: 3000))
            using (var partner = new StorageServerGroup())
            {
                var replication = group.StandIn.ReplicateAsync(CreateDisk(group), partner.StandIn, CreateDisk(partner), LicenseSettingState.Enabled);
                var check = new ReplicationInitializationPrerequisite { ComputerName = group.Address, Credential = Admin };

                var result = check.Execute();
                Assert.NotEqual(ResultState.Passed, result.State);
                Assert.Equal(replication.Id, result.UnhealthyReplication.Single().Id);

                for (var i = 0; i < 50 && result.State != ResultState.Passed; i++)
                {
                    Thread.Sleep(200);
                    result = check.Execute();
                }
                Assert.Equal(ResultState.Passed, result.State);
            }
        }

        [Theory]
        [InlineData("15.0.900.0", LicenseSettingState.Disabled, false)]
        [InlineData("15.1.0.0", LicenseSettingState.Disabled, true)]
        [InlineData("15.0.900.0", LicenseSettingState.Enabled, true)]
        public void A_one_directional_replication_needs_a_partner_of_a_newer_build(string partnerBuild, LicenseSettingState license, bool valid)
        {
            using (var group = new StorageServerGroup())
            using (var partner = new StorageServerGroup(productBuild: partnerBuild))
            {
                var replication = group.StandIn.ReplicateAsync(CreateDisk(group), partner.StandIn, CreateDisk(partner), license);

                var result = new OneDirectionalReplicationPrerequisite { ComputerName = group.Address, Credential = Admin }.Execute();

                Assert.Equal(valid, result.State == ResultState.Passed);
                Assert.Equal(valid ? new string[0] : new[] { replication.Id }, result.InvalidReplications.Select(r => r.Id));
            }
        }
    }
}
