/*
 * Adds a bandwidth feature to an existing Ethernet connection of a Hyper-V virtual machine on the
 * host named by ComputerName. ValidateParameters checks that ConnectionId is not blank and
 * otherwise passes on the base result. Execute connects to the virtualization management proxy,
 * takes a default bandwidth setting object, sets its weight from MinimumBandwidthWeight and adds
 * it as a port feature of that connection. Both methods log any exception and rethrow it, so
 * callers still receive the original error.
 */
using EvveVex.Integrations.Common.Management.root.virtualization.v2;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;
using System;
using System.Management;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    /// <summary>
    /// Add hyper-v bandwidth port feature
    /// </summary>
    public class AddHypervBandwidthPortFeature : ManagementAction<AddHypervBandwidthPortFeatureResult>
    {
        /// <summary>
        /// Id of ethernet connection
        /// </summary>
        public string ConnectionId { get; set; }

        /// <summary>
        /// Minimum bandwidth weight
        /// </summary>
        public long MinimumBandwidthWeight { get; set; }

        /// <summary>
        /// Validate action input parameters
        /// </summary>
        public override bool ValidateParameters()
        {
            // The base result is what gets returned; a failed local check throws
            // ActionParameterException instead of turning this value to false.
            bool valid = base.ValidateParameters();
            try
            {
                if (string.IsNullOrWhiteSpace(ConnectionId))
                {
                    throw new ActionParameterException("Parameter: ConnectionId");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return valid;
        }

        /// <summary>
        /// Execute action and return result
        /// </summary>
        public override AddHypervBandwidthPortFeatureResult Execute()
        {
            AddHypervBandwidthPortFeatureResult result = base.Execute() ?? new AddHypervBandwidthPortFeatureResult();

            try
            {
                var vm_mgmt = VirtualizationManagementProxy.Connect(this.ComputerName, this.Credential);

                // The identifier string chooses which default feature setting the proxy returns;
                // it is passed exactly as written.
                var settings = vm_mgmt.GetDefaultFeatureSetting<Msvm_EthernetSwitchPortBandwidthSettingData>("24AD3CE1-69BD-4978-B2AC-DAAD389D699C");

                // In C#'s default unchecked context this cast does not fail on a negative value;
                // for example, -1 becomes 18446744073709551615.
                settings.Weight = (ulong)MinimumBandwidthWeight;

                vm_mgmt.AddVirtualSwitchPortFeature(this.ConnectionId, new Msvm_EthernetSwitchPortBandwidthSettingData[1] { settings });
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            // State is set to Completed only after AddVirtualSwitchPortFeature returns without
            // throwing.
            result.State = ResultState.Completed;
            return result;
        }
    }
}
