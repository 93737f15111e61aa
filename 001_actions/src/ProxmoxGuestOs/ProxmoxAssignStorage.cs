/*
 * Attaches a set of storage volumes to an existing Proxmox VM as SCSI devices in one configuration
 * update, and tags each volume with a serial. ValidateParameters requires a VM id, at least one
 * device and a SCSI controller type. It logs any ActionParameterException and rethrows it. Execute
 * builds the indexed device map and sends it together with the controller type. It then blocks
 * until the reply arrives and marks the result successful only when no exception was raised.
 */
using EvveVex.SmartDeployment.Actions;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs
{
    public class ProxmoxAssignStorageResult : ManagementActionResult
    {

    }
    public class ProxmoxAssignStorage : ManagementAction<ProxmoxAssignStorageResult>
    {
        public string VirtualMachineId { get; set; }

        /// <summary>
        /// Maps each device specification (the key) to the serial string it should carry (the
        /// value). Both are copied verbatim into the device string.
        /// </summary>
        public Dictionary<string,string> StorageDeviceIds { get; set; }

        public string ScsiHardware { get; set; }

        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();
            try
            {
                if (string.IsNullOrWhiteSpace(VirtualMachineId))
                {
                    throw new ActionParameterException("Parameter: VirtualMachineId");
                }

                if (StorageDeviceIds == null || !StorageDeviceIds.Any())
                {
                    throw new ActionParameterException("Parameter: ValidStorageDeviceIds");
                }

                if (string.IsNullOrWhiteSpace(ScsiHardware))
                {
                    throw new ActionParameterException("Parameter: ScsiHardware");
                }
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);
                throw;
            }

            return result;
        }

        public override ProxmoxAssignStorageResult Execute()
        {
            var result = base.Execute() ?? new ProxmoxAssignStorageResult();
            try
            {
                var client = ProxmoxClusterClient.GetClient();
                // deviceCount gives consecutive indexes 0, 1, 2 and so on, in the order the
                // dictionary enumerates its pairs, so the first pair becomes SCSI slot 0. Example:
                // {"local-lvm:vm-100-disk-1": "S1"} yields slot 0 =
                // "local-lvm:vm-100-disk-1,serial=S1".
                int deviceCount = 0;
                Dictionary<int, string> storageDevices = new Dictionary<int, string>();
                foreach (var pair in StorageDeviceIds)
                {
                    string device = string.Concat(pair.Key, ",serial=", pair.Value);
                    storageDevices.Add(deviceCount, device);
                    deviceCount++;
                }

                var response = client.Vms.UpdateVmConfig(ComputerName, VirtualMachineId, null, null, null, null, scsiN: storageDevices, scsihw: ScsiHardware);
                // Wait blocks until the request completes. A non-success reply is turned into an
                // exception that carries the VM id and the reason phrase.
                response.Wait();

                if (!response.Result.IsSuccess)
                {
                    throw new Exception(string.Format($"Add storage [VM Id - {VirtualMachineId}]: {response.Result.ReasonPhrase}"));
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
