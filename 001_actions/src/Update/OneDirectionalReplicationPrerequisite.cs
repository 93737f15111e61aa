/*
 * Checks active replications whose first server belongs to the local group, flags those that cross
 * into another group and need one-directional verification, and leaves the check incomplete when
 * any are flagged. Execute gathers the local groups, servers and disks through one storage proxy.
 * GetRemoteData reuses that proxy to read partnerships, then connects to the partner group to
 * fetch its server builds. Remote server lists are cached per group ID and partnerships are loaded
 * once, so many replications to one group cost one remote connection. Exceptions are logged and
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveVex.Executive.ClientProxies;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;
using ServiceProxy = EvveVex.SmartDeployment.Common.Executive.ServiceProxy;

namespace EvveVex.SmartDeployment.Actions.Update
{
    public class OneDirectionalReplicationPrerequisite :
        ExecutivePrerequisite<OneDirectionalReplicationResult>
    {
        /// <summary>
        /// Execute sets this before any call to GetRemoteData, which reads partnerships through it,
        /// so GetRemoteData must not run earlier.
        /// </summary>
        private ServiceProxy _proxy;
        private IList<PartnershipData> _partnerships;

        public override OneDirectionalReplicationResult Execute()
        {
            var result = base.Execute() ?? new OneDirectionalReplicationResult();
            result.InvalidReplications = new List<ReplicationData>();
            try
            {
                var connection = ServiceProxy.Connect(ComputerName, Credential);

                _proxy = connection.StorageProxy;

                //deduce servers in our group.
                var ourGroup = _proxy.GetServerGroups().First(g => g.OurGroup);
                var servers = _proxy.GetServers().ToList();
                var ourServers = servers.Where(s => s.GroupId.Equals(ourGroup.Id));

                // A replication counts as local when its first server belongs to our group.
                // ourServers is re-evaluated over the already materialised server list on each
                // call.
                Func<AsyncReplicationData, bool> isLocalSide = r =>
                    ourServers.Any(s => s.Id.Equals(r.FirstServerId));

                var replications = _proxy.GetAsyncReplications().Where(
                    r => isLocalSide(r) && r.IsActiveSide);

                //this part verifies cross group replication which are under one directional license 
                var disks = _proxy.GetVirtualDisks().ToList();
                // Verification is needed when the auto async replication license is not Enabled or
                // the two virtual disks differ in size. First throws if either disk ID is missing
                // from the disk list.
                Func<AsyncReplicationData, bool> requireOneDirectionalVerification = data =>
                     {
                         var first = disks.First(d => d.Id.Equals(data.FirstVirtualDiskId));
                         var second = disks.First(d => d.Id.Equals(data.SecondVirtualDiskId));
                         return !LicenseSettingState.Enabled.Equals(data.AutoAsyncReplicationLicense) ||
                                first.Size != second.Size;
                     };
                foreach (var replication in replications.Where(requireOneDirectionalVerification))
                {
                    var localServer = servers.First(s => s.Id.Equals(replication.FirstServerId));
                    var remoteServer = servers.First(s => s.Id.Equals(replication.SecondServerId));
                    // Replications between servers of the same group are skipped, so no remote
                    // connection is made for them.
                    if (!localServer.GroupId.Equals(remoteServer.GroupId))
                    {
                        remoteServer = GetRemoteData(remoteServer);
                        // The replication is flagged when the local build is equal or newer: local
                        // 5.2.0 against remote 5.1.0 or 5.2.0 is added, while local 5.1.0 against
                        // remote 5.2.0 is not. Both builds must parse as Version strings.
                        if (new Version(localServer.ProductBuild) >= new Version(remoteServer.ProductBuild))
                        {
                            result.InvalidReplications.Add(new ReplicationData()
                            {
                                Id = replication.Id,
                                Alias = replication.Caption
                            });
                        }
                    }
                }

                // Complete is set only when nothing was flagged; otherwise the state stays as
                // base.Execute or the new result left it.
                if (result.InvalidReplications.Count == 0)
                    result.State = ResultState.Complete;
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Keyed by partner group ID and filled lazily by GetRemoteData, so each partner group is
        /// queried at most once per instance.
        /// </summary>
        readonly IDictionary<string, IList<ServerHostData>> _remoteData = new Dictionary<string, IList<ServerHostData>>();

        ServerHostData GetRemoteData(ServerHostData remoteServer)
        {
            if (!_remoteData.ContainsKey(remoteServer.GroupId))
            {
                if (_partnerships == null)
                {
                    _partnerships = _proxy.GetPartnerships().ToList();
                }
                var partnership = _partnerships.First(p => p.GroupId.Equals(remoteServer.GroupId));
                Exception exception = null;
                IBaseServiceAgent<ServiceProxy> connection = null;
                // Host addresses are tried in order, and the first one that connects ends the
                // loop. Each failure is traced as a warning and kept, so the last one can be
                // rethrown if none succeeds.
                foreach (var hostAddress in partnership.HostAddresses)
                {
                    try
                    {
                        connection = ServiceProxy.Connect(hostAddress, Credential);
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                        System.Diagnostics.Trace.TraceWarning(ex.Message);
                        continue;
                    }
                    break;
                }
                if (connection == null)
                {
                    throw exception ?? new Exception("UNKNOWN_CONNECTION_ERROR");
                }
                _remoteData.Add(partnership.GroupId, connection.StorageProxy.GetServers());
            }
            // A remote server's local ID is matched by its suffix, so a local ID ending in ":abc"
            // matches the remote server whose own ID is "abc".
            return _remoteData[remoteServer.GroupId].First(s => remoteServer.Id.EndsWith($":{s.Id}"));
        }
    }
}
