/*
 * Connects HA mirror ports between the servers of the local server group over iSCSI. Execute reads
 * the group's servers, all ports and one snapshot of existing iSCSI sessions, then pairs servers
 * and calls ConnectServerPorts once in each direction per pair. ConnectServerPorts reuses sessions
 * between an initiator and each HA mirror port or adds a target portal, then logs in sessions not
 * yet connected. Setting ServerId limits the work to pairs that include that server.
 */
using EvveVex.Executive;
using EvveVex.Executive.Scsi;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Linq;
using System.Threading;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    ///     Represents the result of a <see cref="ConnectMirrorPortsAction" /> execution.
    /// </summary>
    public class ConnectMirrorPortsResult : ExecutiveActionResult
    {
    }

    /// <summary>
    ///     Represents an action that connects HA mirror ports within each paired EvveVex Server Host.
    /// </summary>
    public class ConnectMirrorPortsAction : ExecutiveAction<ConnectMirrorPortsResult>
    {
        #region Properties
        /// <summary>
        ///     Gets or sets the server ID in case all of them are not applicable.
        /// </summary>
        /// <value>
        ///     The server ID in case all of them are not applicable.
        /// </value>
        public string ServerId { get; set; }
        #endregion

        #region ActionBase Implementation
        /// <summary>
        ///     Executes the action using the configured parameters.
        /// </summary>
        /// <returns>The execution result.</returns>
        public override ConnectMirrorPortsResult Execute()
        {
            var result = base.Execute() ?? new ConnectMirrorPortsResult();
            try
            {
                var proxy = ServiceProxy.Connect(this.ComputerName, this.Credential).StorageProxy;
                // First throws if no group is marked as ours; that group's servers form the target
                // list.
                var ourGroup = proxy.GetServerGroups().First(g => g.OurGroup);
                var targetServers = proxy.GetServers().Where(s => s.GroupId.Equals(ourGroup.Id)).ToArray();

                var initiatorServers = targetServers;
                var areServerIdParamAndTargetServerIdSame = false;
                if (!string.IsNullOrWhiteSpace(this.ServerId))
                {
                    // First throws if ServerId is not among the group's servers; the flag switches
                    // the loops below to pair this one server with every other server.
                    initiatorServers = new[] { targetServers.First(s => s.Id.Equals(this.ServerId, StringComparison.OrdinalIgnoreCase)) };
                    areServerIdParamAndTargetServerIdSame = true;
                }

                var ports = proxy.GetPorts();
                // Sessions are read once and shared by every ConnectServerPorts call; sessions
                // added during the loop are not in this array.
                var existingTargets = proxy.GetiScsiSessions();
                // Without ServerId each unordered pair is visited once: for servers A, B, C, j=0
                // gives A-B and A-C, and j=1 gives B-C. With ServerId set to B, j runs once and i
                // covers A, B and C, which pairs B with A and with C.
                for (int j = 0; j < (areServerIdParamAndTargetServerIdSame ? 1 : initiatorServers.Length - 1); j++)
                {
                    for (int i = j + (areServerIdParamAndTargetServerIdSame ? 0 : 1); i < targetServers.Length; i++)
                    {
                        // Skips pairing a server with itself, which can happen only when ServerId
                        // is set, because i then starts at 0.
                        if (initiatorServers[j] != targetServers[i])
                        {
                            ConnectServerPorts(proxy, initiatorServers[j], targetServers[i], ports, existingTargets);
                            ConnectServerPorts(proxy, targetServers[i], initiatorServers[j], ports, existingTargets);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            result.State = ResultState.Passed;
            return result;
        }
        #endregion

        private static void ConnectServerPorts(ServiceProxy proxy, ServerHostData initiatorServer, ServerHostData targetServer, ScsiPortData[] ports, iScsiSessionData[] iScsiSessions)
        {
            // First throws if the initiator server has no such initiator port.
            var initiator = ports.OfType<ServerMSiScsiInitiatorData>().First(p => initiatorServer.Id.Equals(p.HostId));

            foreach (var target in ports.OfType<ServeriScsiPortData>().Where(p => targetServer.Id.Equals(p.HostId)))
            {
                var roles = target.ServerPortProperties.Role;
                // Only ports whose role flags include HAMirror are connected.
                if (roles.HasFlag(PortRole.HAMirror))
                {
                    var sessions = iScsiSessions
                        .Where(s => s.Target != null && initiator.Id.Equals(s.Target.InitiatorId) && target.PortName.Equals(s.Target.TargetName))
                        .ToArray();
                    try
                    {
                        // If no session matches, only the port's first portal configuration is
                        // added, the sessions returned by that call are used, and the thread
                        // pauses one second.
                        if (!sessions.Any())
                        {
                            var portalTargetsConfigInfo = target.PortConfigInfo.PortalsConfig[0];
                            sessions = proxy.AddTargetPortal(initiator.Id, (string)portalTargetsConfigInfo.Address, portalTargetsConfigInfo.TcpPort);
                            Thread.Sleep(1000);
                        }

                        // Sessions that are already connected are not logged in again.
                        foreach (var session in sessions.Where(s => !s.Connected))
                        {
                            proxy.LoginTarget(session.Id);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure to add the portal or log in is rethrown with both port
                        // captions and the original exception as the inner one; Execute then logs
                        // it and rethrows.
                        throw new Exception($"The {initiator.ExtendedCaption} is unable to connect to the {target.ExtendedCaption}.", ex);
                    }
                }
            }
        }
    }
}
