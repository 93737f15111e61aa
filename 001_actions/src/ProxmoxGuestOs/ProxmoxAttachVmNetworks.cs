/*
 * Attaches network interfaces to an existing Proxmox VM by sending a prebuilt interface map in a
 * single configuration update. ValidateParameters requires a VM id and a non-empty map, and logs
 * and rethrows any ActionParameterException. Execute passes the map unchanged as the netN argument
 * and waits for the reply. It throws on failure and otherwise marks the result successful.
 */
using EvveVex.SmartDeployment.Actions;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Collections.Generic;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs
{
    public class ProxmoxAttachVmNetworksResult : ManagementActionResult
    {
    }

    public class ProxmoxAttachVmNetworks : ManagementAction<ProxmoxAttachVmNetworksResult>
    {
        /// <summary>
        /// Gets or sets the VirtualMachineId.
        /// </summary>
        public string VirtualMachineId { get; set; }

        /// <summary>
        /// gets or sets the NetworkMapping
        /// </summary>
        public Dictionary<int, string> NetworkMapping { get; set; }

        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();
            try
            {
                if (string.IsNullOrWhiteSpace(VirtualMachineId))
                {
                    throw new ActionParameterException("Parameter: VirtualMachineId");
                }

                if (NetworkMapping == null || NetworkMapping.Count == 0)
                {
                    throw new ActionParameterException("Parameter: NetworkMapping");
                }
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);
                throw;
            }

            return result;
        }

        public override ProxmoxAttachVmNetworksResult Execute()
        {
            var result = base.Execute() ?? new ProxmoxAttachVmNetworksResult();
            try
            {
                var client = ProxmoxClusterClient.GetClient();
                // Keys are interface indexes and values are the interface definitions. No
                // formatting is done here, so callers supply strings already in the form the node
                // expects.
                var response = client.Vms.UpdateVmConfig(ComputerName, VirtualMachineId, null, null, null, null, netN: NetworkMapping);
                response.Wait();

                if (!response.Result.IsSuccess)
                {
                    // Any non-success reply becomes an exception with the VM id and the reason
                    // phrase. The catch below logs it and rethrows, so Success is never assigned
                    // on this path.
                    throw new Exception(string.Format($"Attach network on VM Id " + VirtualMachineId + ": "+ response.Result.ReasonPhrase));
                }
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);
                throw;
            }

            result.State = ResultState.Success;
            return result;
        }
    }
}
