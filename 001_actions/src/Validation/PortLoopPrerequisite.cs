/*
 * Checks that each selected server has a connected iSCSI loop. For every host, its
 * ServerMSiScsiInitiatorData initiator is paired with the host's iSCSI ports whose role includes
 * InitiatorTarget. A port counts when a connected session runs from that initiator to a target
 * named like the port. The result is Validated only when every selected server yields an initiator
 * and each initiator has at least one such port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	public class PortLoopResult: ExecutivePrerequisiteResult
	{
	}

	public class PortLoopPrerequisite: ExecutivePrerequisite<PortLoopResult>
	{
		public string ServerName { get; set; }

		public override PortLoopResult Execute()
		{
			var result = base.Execute() ?? new PortLoopResult();
			try
			{
				var agent = ServiceProxy.Connect(ComputerName, Credential);
				var ports = agent.StorageProxy.GetPorts();
				var sessions = agent.StorageProxy.GetiScsiSessions();
				var servers = agent.StorageProxy.GetServers();

				if (!string.IsNullOrWhiteSpace(ServerName))
				{
					servers = new [] { servers.First(s => s.HostName.Equals(ServerName, StringComparison.OrdinalIgnoreCase)) };
				}
				
				// Groups only server SCSI ports by HostId; each group holds one host's ports and
				// is then filtered to the selected servers.
				var groupByHost = ports.OfType<EvveVex.Executive.ServerScsiPortData>().ToLookup(p => p.HostId);
				var results = new Dictionary<string, IList<string>>();
				foreach (var map in groupByHost)
				{
					if (servers.Any(s => s.Id.Equals(map.Key, StringComparison.OrdinalIgnoreCase)))
					{
						var initiator = map.OfType<EvveVex.Executive.ServerMSiScsiInitiatorData>().FirstOrDefault();
						if (initiator != null)
						{
							// Keyed by initiator Id; a second host reporting the same initiator Id
							// would make Add throw, ending in the catch below.
							results.Add(initiator.Id, new List<string>());

							// Bitwise test: the role must contain every InitiatorTarget bit, so a
							// role with extra flags still matches.
							foreach (var sessionTarget in map.OfType<EvveVex.Executive.ServeriScsiPortData>().Where(p => (p.ServerPortProperties.Role & EvveVex.Executive.Scsi.PortRole.InitiatorTarget) == EvveVex.Executive.Scsi.PortRole.InitiatorTarget)) {
								// See if we have a session
								if (sessions.Where(s => s.Target != null && s.Target.InitiatorId.Equals(initiator.Id, StringComparison.OrdinalIgnoreCase) && s.Target.TargetName.Equals(sessionTarget.PortName, StringComparison.OrdinalIgnoreCase)).Any(s => s.Connected))
								{
									results[initiator.Id].Add(sessionTarget.Id);
								}
							}
						}
					}
				}

				// A selected server with no initiator adds no entry, so two servers with only one
				// initiator give 1 != 2 and no validation.
				if (results.Count == servers.Length)
				{
					// Make sure every initiator has at least one connection
					if (results.All(m => m.Value.Count > 0))
					{
						result.State = ResultState.Validated;
					}
				}
			}
			catch (Exception exc)
			{
				DeploymentLog.Write(exc);
				throw;
			}
			return result;
		}
	}

}
