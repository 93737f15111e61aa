using System;
using EvveVex.Integrations.Common.Management;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.Hyperv
{
    /// <summary>
    /// Host results for information on a virtual switch.
    /// </summary>
    public class CreateHypervVirtualSwitchResult : ManagementActionResult
    {
        /// <summary>
        /// Gets or sets the id of the virtual switch.
        /// </summary>
        public string VirtualSwitchId { get; set; }
    }

    /// <summary>
    /// Create a <see cref="CreateHypervVirtualSwitch"/>.
    /// </summary>
    public class CreateHypervVirtualSwitch : ManagementAction<CreateHypervVirtualSwitchResult>
    {
        #region Properties

        /// <summary>
        /// Gets or sets the display name for the switch.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the id of the external port.
        /// </summary>
        public string ExternalPortId { get; set; }

        /// <summary>
        /// Gets or sets whether to allow management operating system access to the external port.
        /// </summary>
        public bool AllowManagement { get; set; }

        /// <summary>
        /// Gets or sets the bandwidth reservation mode.
        /// </summary>
        public BandwidthReservationMode BandwidthReservationMode { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Validate this action's parameters.
        /// </summary>
        /// <returns>True if <see cref="Action.ValidateParameters"/> passes.</returns>
        public override bool ValidateParameters()
        {
            // The base result is returned unless a check below throws.
            bool valid = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace( DisplayName ))
                    throw new ActionParameterException( "Parameter: DisplayName" );
                // AllowManagement and BandwidthReservationMode are not checked. An unset
                // BandwidthReservationMode passes its default enum value to the switch call.
                if (string.IsNullOrWhiteSpace( ExternalPortId ))
                    throw new ActionParameterException( "Parameter: ExternalPortId" );
            }
            catch (Exception exception)
            {
                DeploymentLog.Write( exception );
                throw;
            }

            return valid;
        }

        /// <summary>
        /// Invoke the steps of this action.
        /// </summary>
        /// <returns><see cref="CreateHypervVirtualSwitchResult"/></returns>
        public override CreateHypervVirtualSwitchResult Execute()
        {
            CreateHypervVirtualSwitchResult result = base.Execute() ?? new CreateHypervVirtualSwitchResult();

            try
            {
                IVirtualizationManagementService virtualizationManagementService = VirtualizationManagementProxy.Connect( ComputerName, Credential );
                // The flag selects the switch type: true gives Internal and false gives External.
                VirtualSwitchType switchType = AllowManagement ? VirtualSwitchType.Internal : VirtualSwitchType.External;
                // The Name of the created switch is stored as VirtualSwitchId. The external port
                // id and the reservation mode are passed through without change.
                result.VirtualSwitchId = virtualizationManagementService.CreateVirtualSwitch( DisplayName, switchType, ExternalPortId, BandwidthReservationMode ).Name;
            }
            catch (Exception exception)
            {
                // The exception is logged and rethrown, so State stays unset and no result is
                // returned.
                DeploymentLog.Write( exception );
                throw;
            }

            result.State = ResultState.Succeeded;
            return result;
        }
        #endregion
    }

}
