/*
 * Checks that each storage server, or one named server, owns at least one disk pool. Execute reads
 * pools and servers from the storage proxy, optionally narrows the server list to ServerName,
 * groups pools by ServerId while ignoring pools of unlisted servers, and reports Ok when every
 * listed server has a group.
 */
using System;
using System.Linq;

using EvveVex.Executive;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    /// <summary>
    /// Defines the pool result.
    /// </summary>
    public class PoolResult : ExecutivePrerequisiteResult
    {
    }

    /// <summary>
    /// Defines the pool prerequisite.
    /// </summary>
    public class PoolPrerequisite : ExecutivePrerequisite<PoolResult>
    {
        /// <summary>
        /// Gets or sets the name of the server.
        /// </summary>
        public string ServerName { get; set; }

         public override PoolResult Execute()
        {
            PoolResult result = base.Execute() ?? new PoolResult();

            try
            {
                var service = ServiceProxy.Connect(this.ComputerName, this.Credential);

                var diskPools = service.StorageProxy.GetDiskPools();
                var serverList = service.StorageProxy.GetServers();

                // First throws when no server has that host name, and the outer catch logs and
                // rethrows, so an unknown name fails the check with an exception rather than a
                // failed state.
                if (!string.IsNullOrWhiteSpace(this.ServerName))
                {
                    serverList = new[] { serverList.First(s => s.HostName.Equals(this.ServerName, StringComparison.OrdinalIgnoreCase)) };
                }

                // Grab pools by server Id - ignore unknown pools
                var groupedDiskPools = diskPools.Where(p => serverList.Any(s => s.Id.Equals(p.ServerId, StringComparison.OrdinalIgnoreCase)))
                    .ToLookup(p => p.ServerId);

                // The group count must equal the server count; e.g. three servers with pools on
                // only two give two groups, so the state stays unchanged. An empty server list
                // gives zero groups and passes.
                if (groupedDiskPools.Count == serverList.Length && groupedDiskPools.All(p => p.Count() != 0))
                {
                    result.State = ResultState.Ok;
                }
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
