/*
 * Reports disk pools of the local server group whose available space is below their chunk size,
 * and leaves the check incomplete when any exist. Pools are narrowed to those owned by local
 * servers. Each pool is then matched to its performance record, looked up by shared pool ID when
 * that is set and by pool ID otherwise. Exceptions are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;
using ServiceProxy = EvveVex.SmartDeployment.Common.Executive.ServiceProxy;

namespace EvveVex.SmartDeployment.Actions.Update
{
    public class PoolData
    {
        public string Id { get; set; }
        public string SharedPoolId { get; set; }
        public string Alias { get; set; }
    }

    public class PoolAvailableSpaceResult : ExecutivePrerequisiteResult
    {
        public IList<PoolData> UnhealthyPools { get; set; }
    }

    public class PoolAvailableSpacePrerequisite :
        ExecutivePrerequisite<PoolAvailableSpaceResult>

    {
        public override PoolAvailableSpaceResult Execute()
        {
            var result = base.Execute() ?? new PoolAvailableSpaceResult();
            result.UnhealthyPools = new List<PoolData>();
            try
            {
                var connection = ServiceProxy.Connect(ComputerName, Credential);

                var sp = connection.StorageProxy;

                //deduce servers in our group.
                var ourGroup = sp.GetServerGroups().First(g => g.OurGroup);
                var ourServers = sp.GetServers().Where(s => s.GroupId.Equals(ourGroup.Id));

                //deduce pools of our group (those pools that are local or shared)
                var pools = sp.GetDiskPools().Where(p => ourServers.Select(s => s.Id).Contains(p.ServerId)).ToList();

                // Both performance types are fetched in one call because a pool's record is of
                // either kind, depending on whether the pool is shared.
                var poolPerformances = sp.GetPerformanceByType(
                    PerformanceType.DiskPool, PerformanceType.SharedDiskPool);

                foreach (var pool in pools)
                {
                    var objectId = string.IsNullOrWhiteSpace(pool.SharedPoolId) ? pool.Id : pool.SharedPoolId;
                    // First throws if no record matches the object ID, which aborts the whole
                    // check.
                    var performance = (DiskPoolPerformance)poolPerformances.First(d => d.ObjectId.Equals(objectId)).PerformanceData;
                    // For example, with ChunkSize 1024 and BytesAvailable 512, the pool cannot
                    // hold another chunk and is added.
                    if (performance.BytesAvailable < pool.ChunkSize)
                    {
                        result.UnhealthyPools.Add(new PoolData
                        {
                            Alias = pool.Alias,
                            Id = pool.Id,
                            SharedPoolId = pool.SharedPoolId
                        });
                    }

                }

                // Otherwise the state stays as base.Execute or the new result left it.
                if (result.UnhealthyPools.Count == 0)
                    result.State = ResultState.Complete;
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            return result;
        }
    }
}
