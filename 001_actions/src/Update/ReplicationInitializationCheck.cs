/*
 * Finds async replications whose first server belongs to the local group and reports those that
 * have not finished initialising, leaving the check incomplete when any are found. The
 * prerequisite reads replications and their AsyncReplication performance records through one
 * storage proxy and matches them by replication ID. Exceptions are logged and rethrown.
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
    /// <summary>
    /// OneDirectionalReplicationPrerequisite also uses this type and fills in Alias, while this
    /// check sets only Id.
    /// </summary>
    public class ReplicationData
    {
        public string Id { get; set; }
        public string Alias { get; set; }
    }

    public class ReplicationInitializationResult : ExecutivePrerequisiteResult
    {
        public IList<ReplicationData> UnhealthyReplication { get; set; }
    }

    public class ReplicationInitializationPrerequisite :
        ExecutivePrerequisite<ReplicationInitializationResult>

    {
        public override ReplicationInitializationResult Execute()
        {
            var result = base.Execute() ?? new ReplicationInitializationResult();
            result.UnhealthyReplication = new List<ReplicationData>();
            try
            {
                var connection = ServiceProxy.Connect(ComputerName, Credential);

                var sp = connection.StorageProxy;

                //deduce servers in our group.
                var ourGroup = sp.GetServerGroups().First(g => g.OurGroup);
                // This query is lazy and is enumerated again each time the Any below runs.
                var ourServers = sp.GetServers().Where(s => s.GroupId.Equals(ourGroup.Id));

                //deduce async replications of our group (one of replications sides is local). 
                var replications = sp.GetAsyncReplications().Where(
                    r => ourServers.Any(s => s.Id.Equals(r.FirstServerId)));

                //enumerate async replication performances of our group.
                var performances = sp.GetPerformanceByType(PerformanceType.AsyncReplication);
                foreach (var replication in replications)
                {
                    // First throws when a replication has no performance record, which aborts the
                    // whole check.
                    var performance =
                        (ReplicationPerformance)performances.First(d => d.ObjectId.Equals(replication.Id)).
                            PerformanceData;
                    // Only exactly 100 counts as initialised, so a replication at 99 is added.
                    if (performance.InitializationPercentage != 100)
                    {
                        result.UnhealthyReplication.Add(new ReplicationData()
                        {
                            Id = replication.Id
                        });
                    }
                }

                // Otherwise the state stays as base.Execute or the new result left it.
                if (result.UnhealthyReplication.Count == 0)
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
