/*
 * Rescans the ports of servers in the local group, either all of them or, when ServerId is set,
 * only the server whose ID equals it. Each rescan is started and then awaited before the next one
 * begins, so servers are handled one at a time.
 */
using System.Linq;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;
using ServiceProxy = EvveVex.SmartDeployment.Common.Executive.ServiceProxy;

namespace EvveVex.SmartDeployment.Actions.Update
{
    public class RescanPortsInstallAction : ExecutiveAction<ExecutiveActionResult>
    {
        public string ServerId { get; set; }

        public override ExecutiveActionResult Execute()
        {
            var result = base.Execute() ?? new ExecutiveActionResult();

            try
            {
                var connection = ServiceProxy.Connect(ComputerName, Credential);

                var sp = connection.StorageProxy;

                //deduce servers in our group.
                var ourGroup = sp.GetServerGroups().First(g => g.OurGroup);
                var servers = sp.GetServers().Where(s => s.GroupId.Equals(ourGroup.Id));
                if (!string.IsNullOrWhiteSpace(ServerId))
                {
                    // An ID that is not in the local group leaves nothing to rescan, and the
                    // action still completes.
                    servers = servers.Where(s => s.Id.Equals(ServerId));
                }
                foreach (var server in servers)
                {
                    sp.Service.EndRescanServerPorts(sp.Service.BeginRescanServerPorts(server.Id, null, null));
                }
            }
            catch (System.Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            // Reached only when no exception was thrown, because the catch rethrows after logging.
            result.State = ResultState.Complete;
            return result;
        }
    }
}
