/*
 * Connects iSCSI initiators to the target ports on the chosen servers, all of them unless
 * ServerName picks one. The first Microsoft iSCSI initiator of each host is paired with every
 * iSCSI port on that host that has the Target role. A session that already matches the pair is
 * reused. Otherwise a target portal is added at the port's first portal address on port 3260. Any
 * session not yet connected is then logged in. Failures for a single target are logged and
 * skipped. The action then throws unless every chosen server produced an initiator entry with at
 * least one connected target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class PortLoopInstallResult : ExecutiveActionResult
    {
    }

    /// <summary>
    /// Create iSCSI sessions between IPSAN ports and initiators
    /// </summary>
    public class PortLoopInstallAction : ExecutiveAction<PortLoopInstallResult>
    {
        /// <summary>
        /// Default iSCSI port number
        /// </summary>
        private const int PortNumber = 3260;

        /// <summary>
        /// Server to create sessions on. All servers if not supplied.
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// Create sessions between ports and target
        /// </summary>
        /// <returns></returns>
        public override PortLoopInstallResult Execute()
        {
            PortLoopInstallResult result = base.Execute() ?? new PortLoopInstallResult();
            try
            {
                EvveVex.Executive.ClientProxies.IBaseServiceAgent<ServiceProxy> serviceProxy = ServiceProxy.Connect(ComputerName, Credential);

                ScsiPortData[] ports = serviceProxy.StorageProxy.GetPorts();
                iScsiSessionData[] sessions = serviceProxy.StorageProxy.GetiScsiSessions();
                ServerHostData[] servers = serviceProxy.StorageProxy.GetServers();
                if (!string.IsNullOrWhiteSpace(ServerName))
                {
                    // First throws InvalidOperationException when no HostName matches,
                    // case-insensitively.
                    servers = new[] { servers.First(s => s.HostName.Equals(ServerName, StringComparison.OrdinalIgnoreCase)) };
                }

                // Server ports grouped by HostId; groups are matched to servers by Id.
                var initiatorMap = ports.OfType<ServerScsiPortData>().ToLookup(p => p.HostId);

                var connected = new Dictionary<string, IList<string>>();
                foreach (var map in initiatorMap)
                {
                    if (servers.Any(s => s.Id.Equals(map.Key, StringComparison.OrdinalIgnoreCase)))
                    {
                        // Only the first initiator of a host is used; a host without one gets no
                        // entry, which fails the count check at the end.
                        var initiator = map.OfType<ServerMSiScsiInitiatorData>().FirstOrDefault();
                        if (initiator != null)
                        {
                            // Dictionary.Add throws ArgumentException if the same initiator id
                            // appears under two hosts, aborting the whole action.
                            connected.Add(initiator.Id, new List<string>());
                            // A bit test, so ports carrying Target together with other role flags
                            // also qualify.
                            foreach (ServeriScsiPortData sessionTarget in map.OfType<ServeriScsiPortData>().Where(p => (p.ServerPortProperties.Role & PortRoles.Target) == PortRoles.Target))
                            {
                                // Existing sessions match on initiator id and on target name equal
                                // to the port name, both case-insensitive.
                                iScsiSessionData[] portalSessions = sessions.Where(s => s.Target != null
                                                                                        && s.Target.InitiatorId.Equals(initiator.Id, StringComparison.OrdinalIgnoreCase)
                                                                                        && s.Target.TargetName.Equals(sessionTarget.PortName, StringComparison.OrdinalIgnoreCase)).ToArray();

                                try
                                {
                                    if (!portalSessions.Any())
                                    {
                                        // Only the first portal address is used; an empty portal
                                        // list throws here and is handled by the per-target catch.
                                        portalSessions = serviceProxy.StorageProxy.AddTargetPortal(initiator.Id, (string)sessionTarget.PortConfigInfo.PortalsConfig[0].Address, PortNumber);
                                    }

                                    foreach (iScsiSessionData portalSession in portalSessions)
                                    {
                                        // Already connected sessions are left alone, so rerunning
                                        // does not log in twice.
                                        if (!portalSession.Connected)
                                        {
                                            serviceProxy.StorageProxy.LoginTarget(portalSession.Id);
                                        }
                                    }
                                    // Reached only when every login succeeded, so a target counts
                                    // only when fully connected.
                                    connected[initiator.Id].Add(sessionTarget.Id);
                                }
                                catch (Exception ex)
                                {
                                    // Failures are logged per target and the loop continues with
                                    // the next port.
                                    DeploymentLog.Write(ex);
                                }
                            }
                        }
                    }
                }

                // E.g. two servers where one host has no initiator gives Count 1, not 2, and
                // throws; so does an initiator whose targets all failed.
                if (connected.Count != servers.Length || connected.Any(m => m.Value.Count == 0))
                {
                    throw new DeploymentException(string.Format(Resources.ConnectionNotFound));
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            result.State = ResultState.Succeed;
            return result;
        }
    }
}
