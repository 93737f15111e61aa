/*
 * Narrows a caller-supplied list of device paths to those still usable on the Proxmox node
 * ComputerName. It lists the node's disks through the shared cluster client. A path is kept only
 * when the node reports it, its health is exactly OK or PASSED in any case, and it has no "used"
 * property. Paths the node does not report are silently dropped. The output order follows the
 * node's disk list, not the input order. A failed listing throws with the reason phrase and is
 * logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs {

    public class ProxmoxQueryValidAvailableStorageResult : ManagementActionResult {

        public String[] ValidStorageDeviceNames { get; set; }

    }

    public class ProxmoxQueryValidAvailableStorage : ManagementAction<ProxmoxQueryValidAvailableStorageResult> {

        /// <summary>
        /// Must be set before Execute; the Contains lookup runs against it for every reported disk.
        /// </summary>
        public String[] StorageDeviceNames { get; set; }

        public override ProxmoxQueryValidAvailableStorageResult Execute() {
            ProxmoxQueryValidAvailableStorageResult result = base.Execute() ?? new ProxmoxQueryValidAvailableStorageResult();

            try {

                Task<ProxmoxVE.ApiResponse> diskResponse = ProxmoxClusterClient.GetClient().Nodes.ListDisks(base.ComputerName);
                diskResponse.Wait();
                if (diskResponse.Result.IsSuccess) {
                    List<String> storageDevices = new List<String>();
                    foreach (ProxmoxVE.DynamicDictionary node in diskResponse.Result.ResponseContent.data) {
                        String devicePath = node.GetString("devpath");
                        if (StorageDeviceNames.Contains(devicePath)) {
                            String healthStatus = node.GetString("health")?.ToUpper();
                            // Unlike QueryProxmoxSettings, this is a whole-value match: "SMART
                            // PASSED" would not qualify here. A null health also fails both tests.
                            if (healthStatus == "OK" || healthStatus == "PASSED") {
                                if (!node.HasProperty("used"))
                                    storageDevices.Add(devicePath);
                            }
                        }
                    }

                    result.ValidStorageDeviceNames = storageDevices.ToArray();
                }
                else
                    throw new Exception(String.Format("List disks on " + ComputerName + ": " + diskResponse.Result.ReasonPhrase));
            } catch (Exception exc) {
                DeploymentLog.Write(exc);
                throw;
            }

            result.State = ResultState.Success;
            return result;
        }

    }

}
