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
    public class ProxmoxAttachVMIsoDeviceResult : ManagementActionResult
    {
    }

    /// <summary>
    /// Class to mount the iso file on a VM in Proxmox
    /// </summary>
    public class ProxmoxAttachVMIsoDevice : ManagementAction<ProxmoxAttachVMIsoDeviceResult>
    {
        /// <summary>
        /// Gets or sets the StorageDevice.
        /// </summary>
        public string StorageDevice { get; set; }

        /// <summary>
        /// Gets or sets the Iso.
        /// </summary>
        public string IsoName { get; set; }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the Virtual Machine Id.
        /// </summary>
        public string VirtualMachineId { get; set; }

        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();
            try
            {
                if (string.IsNullOrWhiteSpace(StorageDevice))
                {
                    throw new ActionParameterException("Parameter: StorageDevice");
                }
                if (string.IsNullOrWhiteSpace(IsoName))
                {
                    throw new ActionParameterException("Parameter: IsoName");
                }

                if (Index < 0)
                {
                    throw new ActionParameterException("Parameter: Index");
                }
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Executes the method to mount the iso file
        /// </summary>
        /// <returns>The result of the action after execution</returns>
        public override ProxmoxAttachVMIsoDeviceResult Execute()
        {
            var result = base.Execute() ?? new ProxmoxAttachVMIsoDeviceResult();
            try
            {
                var client = ProxmoxClusterClient.GetClient();
                var vmIsoStorage = string.Concat("file=", StorageDevice, ":iso/", IsoName, ",media=cdrom");
                Dictionary<int, string> isoProperty = new Dictionary<int, string> { { Index, vmIsoStorage } };

                var response = client.Vms.UpdateVmConfig(ComputerName, VirtualMachineId, null, null, null, null, ideN: isoProperty);
                response.Wait();

                if (!response.Result.IsSuccess)
                {
                    throw new Exception(string.Format($"Mount ISO " + IsoName + " on VM Id " + VirtualMachineId + ": " + response.Result.ReasonPhrase));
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
