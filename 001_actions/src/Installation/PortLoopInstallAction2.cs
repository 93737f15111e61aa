/*
 * Connects each iSCSI initiator on a storage server to the target ports reported for the same
 * host. Execute reads all ports and sessions once, groups server SCSI ports by HostId, and handles
 * each group that contains a ServerMSiScsiInitiatorData. For every target-role iSCSI port in that
 * group, it adds a target portal when no session exists and logs in the first session if it is not
 * connected. Failures for a single port are only logged. After all hosts are done, the action
 * fails if any initiator recorded no target port.
 */
using System;
using System.Linq;
using System.Collections.Generic;


using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.Executive;
using EvveVex.Executive.Scsi;
using System.Net.Http;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class PortLoopInstallAction2 : ExecutiveAction<PortLoopInstallResult>
    {
        #region Methods

        /// <summary>
        /// Port number used for every target portal added below.
        /// </summary>
        private const int PortNumber = 3260;

        public override PortLoopInstallResult Execute()
        {
            PortLoopInstallResult result = base.Execute() ?? new PortLoopInstallResult();
            try
            {
                var proxy = ServiceProxy.Connect(ComputerName, Credential);
                var ports = proxy.StorageProxy.GetPorts();
                var sessions = proxy.StorageProxy.GetiScsiSessions();
                // Grouping by HostId keeps each host's initiator together with that host's own
                // iSCSI ports.
                var initiatorPortals = ports.OfType<ServerScsiPortData>().ToLookup(p => p.HostId);
                var result1 = new Dictionary<string, IList<string>>();
                foreach (var iscsiInitiator in initiatorPortals)
                {
                    var initiator = iscsiInitiator.OfType<ServerMSiScsiInitiatorData>().FirstOrDefault();
                    if (initiator != null)
                    {
                        // Add throws ArgumentException if two hosts report the same initiator Id,
                        // and the outer catch then ends the whole action.
                        result1.Add(initiator.Id, new List<string>());
                        // A port qualifies whenever its Role includes the Target flag, even if
                        // other flags are also set.
                        foreach (var sessionTarget in iscsiInitiator.OfType<ServeriScsiPortData>().Where(p => ((p.ServerPortProperties.Role & PortRole.Target) == PortRole.Target)))
                        {
                            // Sessions match on initiator id and target name compared ignoring
                            // case, and sessions without a Target are skipped.
                            var _sessions = sessions.Where(s => s.Target != null && s.Target.InitiatorId.Equals(initiator.Id, StringComparison.OrdinalIgnoreCase) && s.Target.TargetName.Equals(sessionTarget.PortName, StringComparison.OrdinalIgnoreCase)).ToArray();
                            try
                            {
                                if (!_sessions.Any())
                                {
                                    // Only the port's first configured portal address is used, and
                                    // the returned sessions replace the empty set.
                                    _sessions = proxy.StorageProxy.AddTargetPortal(initiator.Id, (string)(sessionTarget.PortConfigInfo.PortalsConfig[0].Address), (ushort)PortNumber);
                                }
                                foreach (var session in _sessions)
                                {
                                    if (!session.Connected)
                                    {
                                        proxy.StorageProxy.LoginTarget(session.Id);
                                    }
                                    result1[initiator.Id].Add(sessionTarget.Id);
                                    // The break stops after the first session, so each target port
                                    // gets at most one login and its Id is recorded once.
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // The exception is swallowed so one failing port does not stop the
                                // remaining ports and hosts, and that port is simply left
                                // unrecorded.
                                DeploymentLog.Write(ex);
                            }
                        }
                    }
                }
                // Hosts without an initiator never get an entry, so only initiators that reached
                // no target trigger this. An empty dictionary passes.
                if (result1.Any(m => m.Value.Count == 0))
                {
                    throw new Common.DeploymentException(string.Format(Properties.Resources.ConnectionNotFound));
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            result.State = ResultState.Completed;
            return result;
        }
        #endregion
    }
}
