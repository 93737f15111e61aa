using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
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
    /// The disk pools of a storage server group: created from the free disks, with tiers and storage allocation unit.
    /// </summary>
    [Collection(ProxmoxSDK.ProxmoxServerCollection.Name)]
    public class StorageServerPoolTests
    {
        private static string[] Serials(StorageServerGroup group, DiskPoolData pool) =>
            group.Proxy.GetPhysicalDisks().Where(d => d.PoolMemberId == pool.Id).Select(d => d.InquiryData.Serial).OrderBy(s => s).ToArray();

        [Fact]
        public void Creates_a_pool_on_each_server_from_its_free_disks_of_the_smallest_sector_size()
        {
            using (var group = new StorageServerGroup())
            {
                Assert.NotEqual(ResultState.Passed, new PoolPrerequisite { ComputerName = group.Address, Credential = Admin }.Execute().State);

                Assert.Equal(ResultState.Passed, new PoolInstallAction { ComputerName = group.Address, Credential = Admin }.Execute().State);

                var pools = group.Proxy.GetDiskPools();
                Assert.Equal(2, pools.Length);
                var pool1 = pools.Single(p => p.ServerId == group.Server(group.Server1).Id);
                Assert.Equal(new[] { "D1A", "D1B" }, Serials(group, pool1));
                Assert.Equal(512UL, pool1.SectorSize.Value);
                Assert.Equal(128UL << 20, pool1.ChunkSize.Value);
                Assert.Equal(ResultState.Passed, new PoolPrerequisite { ComputerName = group.Address, Credential = Admin }.Execute().State);
                Assert.Equal(ResultState.Passed, new PoolAvailableSpacePrerequisite { ComputerName = group.Address, Credential = Admin }.Execute().State);
                Assert.Equal(ResultState.Passed, new PoolReclaimPrerequisite { ComputerName = group.Address, Credential = Admin }.Execute().State);

                // a server that has a pool gets no other
                new PoolInstallAction { ComputerName = group.Address, Credential = Admin }.Execute();
                Assert.Equal(2, group.Proxy.GetDiskPools().Length);
            }
        }

        [Fact]
        public void Finds_the_physical_disks_of_a_server_online_and_healthy()
        {
            using (var group = new StorageServerGroup(diskStatus: PhysicalDiskStatus.Healthy))
            {
                Assert.Equal(ResultState.Passed, new DiskOnlinePrerequisite { ComputerName = group.Address, Credential = Admin, ServerName = group.Server2 }.Execute().State);
            }
        }

        [Fact]
        public void A_server_without_a_pool_or_free_disks_fails()
        {
            using (var group = new StorageServerGroup(disksInUse: true))
            {
                // (the action formats its PhysicalDiskNotFound message without its argument: a FormatException comes out)
                Assert.ThrowsAny<Exception>(() => new PoolInstallAction { ComputerName = group.Address, Credential = Admin, ServerName = group.Server1 }.Execute());
                Assert.Empty(group.Proxy.GetDiskPools());
            }
        }

        [Fact]
        public void Creates_a_pool_of_the_disks_given_tiers_with_the_allocation_unit_given()
        {
            using (var group = new StorageServerGroup(diskStatus: PhysicalDiskStatus.FailoverReserve))
            {
                var action = new PoolInstallExAction
                {
                    ComputerName = group.Address, Credential = Admin, ServerName = group.Server2, SAU = 1024, MaxTier = 2,
                    PhysicalDiskSerialIdTierMap = new Dictionary<string, int> { ["D2A"] = 1, ["D2B"] = 2 }
                };
                Assert.Equal(ResultState.Passed, action.Execute().State);

                var pool = WaitForPool(group);
                Assert.Equal(group.Server(group.Server2).Id, pool.ServerId);
                Assert.Equal(new[] { "D2A", "D2B" }, Serials(group, pool));
                Assert.Equal(1UL << 30, pool.ChunkSize.Value);

                // a tier above the highest is refused
                action.ServerName = group.Server1;
                action.PhysicalDiskSerialIdTierMap = new Dictionary<string, int> { ["D1A"] = 3 };
                Assert.ThrowsAny<Exception>(() => action.Execute());
            }
        }

        [Fact]
        public void A_pool_with_less_than_an_allocation_unit_free_is_unhealthy()
        {
            using (var group = new StorageServerGroup())
            {
                new PoolInstallAction { ComputerName = group.Address, Credential = Admin, ServerName = group.Server1 }.Execute();
                var pool = group.Proxy.GetDiskPools().Single();
                group.Proxy.CreatePoolLogicalDisk(pool.Id, PoolVolumeType.Single, new DataSize(200 * GB - (64UL << 20)), null, null, null, false);

                var result = new PoolAvailableSpacePrerequisite { ComputerName = group.Address, Credential = Admin }.Execute();

                Assert.NotEqual(ResultState.Passed, result.State);
                Assert.Equal(pool.Id, result.UnhealthyPools.Single().Id);
            }
        }

        private static DiskPoolData WaitForPool(StorageServerGroup group)
        {
            for (var i = 0; i < 50 && group.Proxy.GetDiskPools().Length == 0; i++)
            {
                Thread.Sleep(100);
            }
            return group.Proxy.GetDiskPools().Single();
        }
    }
}
