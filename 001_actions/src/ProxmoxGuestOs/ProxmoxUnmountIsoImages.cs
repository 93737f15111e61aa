using System;
using System.Collections.Generic;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using ProxmoxVE;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs
{
    /// <summary>
    /// Provides a proxy for the ProxmoxUnmountIsoImagesResult class.
    /// </summary>
    public class ProxmoxUnmountIsoImagesResult : ManagementActionResult
    {
        // Nothing to see here.
    }

    /// <summary>
    /// Provides a proxy for the ProxmoxUnmountIsoImages class.
    /// </summary>
    public class ProxmoxUnmountIsoImages : ManagementAction<ProxmoxUnmountIsoImagesResult>
    {

        /// <summary>
        /// Gets or sets the value of the ProxmoxUnmountIsoImages.VirtualMachineId property.
        /// </summary>
        public string VirtualMachineId { get; set; }

        /// <summary>
        /// See <see cref="Entity.Action.ValidateParameters"/>
        /// </summary>
        /// <returns>True if the action can be executed, False otherwise.</returns>
        public override bool ValidateParameters()
        {
            bool result = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(VirtualMachineId))
                {
                    throw new ActionParameterException("Parameter: VirtualMachineId");
                }
                               
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// See <see cref="Entity.Action.Execute"/>
        /// </summary>
        /// <returns>The execute result.</returns>
        public override ProxmoxUnmountIsoImagesResult Execute()
        {
            var result = base.Execute() ?? new ProxmoxUnmountIsoImagesResult();

            try
            {
                var client = ProxmoxGuestOs_Common.ProxmoxClusterClient.GetClient();

                var unmount = new Dictionary<int, string>()
                {
                    { 0, "none,media=cdrom" },
                    { 1, "none,media=cdrom" },
                };

                var response = client.Vms.UpdateVmConfig(ComputerName, VirtualMachineId, ideN: unmount);
                
                response.Wait();

                if (!response.Result.IsSuccess)
                {
                    throw new Exception($"Unmount ISOs on VM Id {VirtualMachineId}: {response.Result.ReasonPhrase}");
                }                
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            result.State = ResultState.Succeeded;
            return result;
        }
    }
}
