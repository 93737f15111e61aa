using System;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// Adds no members to the executive result.
    /// </summary>
    public class HypervisorHostInstallResult : ExecutiveActionResult
    {
    }

    /// <summary>
    /// Sets Hypervisor host
    /// </summary>
    public class HypervisorHostInstallAction : ExecutiveAction<HypervisorHostInstallResult>
    {
        /// <summary>
        /// Get or sets the server id
        /// </summary>
        public string ServerId { get; set; }

        /// <summary>
        /// Get or sets the client id
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Specifies whether the install action parameters are valid.
        /// </summary>
        /// <returns >True if the action parameters are valid, false otherwise.</returns>
        public override bool ValidateParameters()
        {
            // Both IDs must be non-blank. They are passed on as given, without any format check.
            bool result = base.ValidateParameters();

            try
            {
                // check if ServerId not empty
                if (string.IsNullOrWhiteSpace(ServerId))
                {
                    throw new ActionParameterException("Parameter: ServerId");
                }

                // check if ClientId not empty
                if (string.IsNullOrWhiteSpace(ClientId))
                {
                    throw new ActionParameterException("Parameter: ClientId");
                }
            }
            catch (ActionParameterException ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <returns >Result of the action execution.</returns>
        public override HypervisorHostInstallResult Execute()
        {
            HypervisorHostInstallResult result = base.Execute() ?? new HypervisorHostInstallResult();

            try
            {
                // The hypervisor host is set through the StorageProxy of the connected service.
                var service = ServiceProxy.Connect(ComputerName, Credential);

                // set Hypervisor host
                service.StorageProxy.SetHypervisorHost(ServerId, ClientId);

                // Success is set only after SetHypervisorHost returns without throwing.
                result.State = ResultState.Success;
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }
    }
}
