using System;
using System.Linq;
using System.Text;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs
{
    /// <summary>
    /// Provides a proxy for the ProxmoxStopVirtualMachineResult class.
    /// </summary>
    public class ProxmoxStopVirtualMachineResult : ManagementActionResult
    {
        /// <summary>
        /// Holds the "Value" of the first response data item, or null when the data is empty.
        /// </summary>
        public string UPId
        {
            get;
            set;
        }       
    }
    /// <summary>
    /// Provides a proxy for the ProxmoxStopVirtualMachine class.
    /// </summary>
    public class ProxmoxStopVirtualMachine : ManagementAction<ProxmoxStopVirtualMachineResult>
    {
        /// <summary>
        /// Gets or sets the value of the ProxmoxStopVirtualMachine.VirtualMachineId property.
        /// </summary>
        public string VirtualMachineId { get; set; }

        /// <summary>
        /// See <see cref="EvveVex.SmartDeployment.Common.Entity.Action.ValidateParameters"/>
        /// </summary>
        /// <returns>True if the action can be executed, False otherwise.</returns>
        public override bool ValidateParameters()
        {
            // The base result is passed through. A blank VirtualMachineId throws instead of
            // returning false.
            bool result = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(this.VirtualMachineId))
                {
                    throw new ActionParameterException("Parameter: VirtualMachineId");
                }

            }
            catch (Exception ex)
            {
                // Logs the exception and rethrows it unchanged, so the caller still sees the
                // ActionParameterException.
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// See <see cref="EvveVex.SmartDeployment.Common.Entity.Action.Execute"/>
        /// </summary>
        /// <returns>The result.</returns>
        public override ProxmoxStopVirtualMachineResult Execute()
        {
            var result = base.Execute() ?? new ProxmoxStopVirtualMachineResult();

            try
            {
                var response = ProxmoxGuestOs_Common.ProxmoxClusterClient.GetClient().Vms.StopVm(ComputerName, VirtualMachineId);
                // Blocks until the stop request finishes. A faulted task throws from Wait as an
                // AggregateException.
                response.Wait();

                if (response.Result.IsSuccess)
                {
                    // An empty data list leaves UPId null and still counts as success.
                    result.UPId = response.Result.ResponseContent.data.FirstOrDefault()?.GetString("Value");
                }
                else
                {
                    // A non-success status becomes an exception here. It is logged and rethrown
                    // below, so State is never set to Succeeded.
                    throw new Exception($"Stop VM {VirtualMachineId}: {response.Result.ReasonPhrase}");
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
