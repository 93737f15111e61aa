/*
 * Asks the shared Proxmox cluster client to reload the network configuration of the node named by
 * ComputerName. It blocks until the call finishes and stores the task identifier from the reply on
 * the result.
 */
using System;
using System.Linq;
using System.Text;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs
{
    /// <summary>
    /// The class use to reload network configuration
    /// </summary>
    public class ProxmoxReloadNetworkConfiguration : ManagementAction<ProxmoxReloadNetworkConfigurationResult>
    {
        /// <summary>
        /// See <see cref="Action.Execute"/>
        /// </summary>
        /// <returns>The execute result.</returns>
        public override ProxmoxReloadNetworkConfigurationResult Execute()
        {
            ProxmoxReloadNetworkConfigurationResult oResult = base.Execute() ?? new ProxmoxReloadNetworkConfigurationResult();
            try
            {
                // The call returns a task, and Wait blocks the action until it completes; a
                // faulted task surfaces here as an exception that the catch below logs and
                // rethrows.
                var response = ProxmoxGuestOs_Common.ProxmoxClusterClient.GetClient().Network.ReloadNetworkConfig(ComputerName);
                response.Wait();

                if (response.Result.IsSuccess)
                {
                    // UPId is the Value field of the first data entry, or null when the reply
                    // carries no entries.
                    oResult.UPId = response.Result.ResponseContent.data.FirstOrDefault()?.GetString("Value");
                }
                else
                {
                    throw new Exception($"Reload network configuration on {ComputerName}: {response.Result.ReasonPhrase}");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            oResult.State = ResultState.Succeeded;
            return oResult;
        }
    }
}
