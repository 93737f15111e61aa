/*
 * Finds clients whose virtual-target connections to servers of the local group are missing or
 * down. Servers and clients can be narrowed by ServerId and ClientId. For each server and client
 * pair, it looks up the target domain with that client as initiator and that server as target. It
 * then checks every device in that domain against the port connection list. Each failing client is
 * reported once, with its host name as the alias. State becomes Successful only when no client is
 * reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Update
{
    public class ClientData
    {
        public string Id { get; set; }
        public string Alias { get; set; }
    }
    public class ClientConnectionResult
        : ExecutivePrerequisiteResult
    {
        public IList<ClientData> NotConnectedClients { get; set; }
    }
    public class ClientConnectionPrerequisite : ExecutivePrerequisite<ClientConnectionResult>
    {
        public string ClientId { get; set; }
        public string ServerId { get; set; }

        public override ClientConnectionResult Execute()
        {
            ClientConnectionResult result = base.Execute() ?? new ClientConnectionResult();
            // Created before any lookup, so the duplicate check and the final count always have a
            // list to use.
            result.NotConnectedClients = new List<ClientData>();
            try
            {
                var svc = ServiceProxy.Connect(
                        this.ComputerName,
                        this.Credential).
                    StorageProxy;

                var ourGroup = svc.GetServerGroups().First(g => g.OurGroup);
                // A ServerId that matches nothing leaves no servers, so the loops do nothing and
                // the check passes instead of throwing.
                var servers = svc.GetServers().Where(s => s.GroupId.Equals(ourGroup.Id));

                if (!string.IsNullOrWhiteSpace(ServerId))
                {
                    servers = servers.Where(s => s.Id.Equals(ServerId, StringComparison.OrdinalIgnoreCase));
                }

                var clients = svc.GetClients();
                if (!string.IsNullOrWhiteSpace(ClientId))
                {
                    // Client ids are compared ignoring case. An unmatched ClientId leaves no
                    // clients, which also makes the check pass.
                    clients = clients.
                        Where(c => c.Id.Equals(ClientId, StringComparison.OrdinalIgnoreCase)).
                        ToArray();
                }

                var devices = svc.GetTargetDevices();
                var domains = svc.GetTargetDomains();
                // Port connections are fetched once, through the service's Begin/End pair, and
                // reused for every device below.
                var connections = svc.Service.EndGetPortConnections(
                    svc.Service.BeginGetPortConnections(null, null));

                foreach (ServerHostData server in servers)
                {
                    foreach (ClientHostData client in clients)
                    {
                        VirtualTargetDomainData targetDomain = domains
                          .FirstOrDefault(
                              d => d.InitiatorHostId.Equals(client.Id) &&
                                   d.TargetHostId.Equals(server.Id));

                        // A pair with no target domain has nothing to check and is not counted as
                        // disconnected.
                        if (targetDomain == null)
                        {
                            continue;
                        }

                        foreach (VirtualTargetDeviceData targetDevice in devices.Where(
                            d => d.TargetDomainId.Equals(
                                     targetDomain.Id)))
                        {
                            // A connection matches only when its A side is the device's target
                            // port and its B side is the initiator port. The reverse orientation
                            // is not matched.
                            PortConnectionData targetDeviceConnection =
                                connections.
                                    FirstOrDefault(
                                    c => c.PortAId.Equals(
                                             targetDevice.
                                                 TargetPortId) &&
                                         c.PortBId.Equals(
                                             targetDevice.
                                                 InitiatorPortId));

                            if (targetDeviceConnection == null ||
                                !targetDeviceConnection.Connected)
                            {
                                if (!result.NotConnectedClients.Any(c => c.Id.Equals(client.Id)))
                                {
                                    result.NotConnectedClients.Add(new ClientData { Id = client.Id, Alias = client.HostName });
                                }
                                // One bad device settles this client for this server, so the
                                // remaining devices are skipped. Other servers are still scanned,
                                // and the Any check above keeps the client from being added twice.
                                break;
                            }
                        }
                    }
                }
                if (result.NotConnectedClients.Count == 0)
                {
                    result.State = ResultState.Successful;
                }
            }
            catch (Exception ex)
            {
                Common.Logging.DeploymentLog.Write(ex);
                throw;
            }
            return result;
        }
    }
}
