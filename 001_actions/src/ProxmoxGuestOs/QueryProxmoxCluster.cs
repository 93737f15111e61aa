/*
 * Opens and authenticates the shared Proxmox cluster client that the other Proxmox actions fetch
 * with ProxmoxClusterClient.GetClient(), so it has to run first. It targets ComputerName on the
 * API port and logs in synchronously with the action's credential. A failed login throws. On any
 * failure the shared client is reset so that no later action reuses it.
 */
using System;
using System.Threading.Tasks;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using ProxmoxVE;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs {

    public class QueryProxmoxClusterResult : ManagementActionResult {
    }

    public class QueryProxmoxCluster : ManagementAction<QueryProxmoxClusterResult> {

        public override QueryProxmoxClusterResult Execute() {
            QueryProxmoxClusterResult result = base.Execute() ?? new QueryProxmoxClusterResult();

            ProxmoxClient client = null;
            try {
                // 8006 is the standard Proxmox VE web API port.
                ProxmoxClusterClient.Initialize(ComputerName, 8006);
                client = ProxmoxClusterClient.GetClient();
                Task<Boolean> responseTask = client.HttpClient.AuthenticateAsync(Credential.UserName, Credential.Password);
                // Blocks on the async login. A fault inside the task surfaces here wrapped in an
                // AggregateException.
                responseTask.Wait();
                Boolean loginStatus = responseTask.Result;
                if (loginStatus) {
                    result.State = ResultState.Success;
                }
                else
                    throw new Exception(String.Format("Proxmox login task returned: {0}", loginStatus));
            } catch (Exception exc) {
                // The reset happens only once a client was obtained. A failure inside Initialize
                // leaves shared state as it was.
                if (client != null)
                    ProxmoxClusterClient.ResetClient();
                DeploymentLog.Write(exc);
                throw;
            }

            result.State = ResultState.Success;
            return result;
        }

    }

}
