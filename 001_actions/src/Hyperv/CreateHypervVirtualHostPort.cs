/*
 * Adds an Ethernet connection for the Hyper-V host itself to an existing virtual switch, and
 * reports the new port settings with the host network adapter behind them. ValidateParameters
 * requires a display name and a switch id. Execute connects to ComputerName with Credential and
 * builds port settings from the pool default. It then attaches them to the switch and follows WMI
 * associations from the created settings to the switch port and on to the host adapter. Both
 * methods log any failure and rethrow it unchanged.
 */
using System;
using System.Linq;
using EvveVex.Integrations.Common.Management;
using EvveVex.Integrations.Common.Management.root.standardcimv2;
using EvveVex.Integrations.Common.Management.root.virtualization.v2;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.Hyperv
{
    /// <summary>
    /// Host results for information on a host/management adapter.
    /// </summary>
    public class CreateHypervVirtualHostPortResult : ManagementActionResult
    {
        /// <summary>
        /// The external port created.
        /// </summary>
        public Msvm_EthernetPortAllocationSettingData Port { get; set; }

        /// <summary>
        /// Gets or sets the host adapter for the switch port.
        /// </summary>
        public MSFT_NetAdapter Adapter { get; set; }
    }

    /// <summary>
    /// Create a <see cref="CreateHypervVirtualHostPort"/>.
    /// </summary>
    public class CreateHypervVirtualHostPort : ManagementAction<CreateHypervVirtualHostPortResult>
    {
        #region Properties

        /// <summary>
        /// Gets or sets the device name.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the virtual switch id.
        /// </summary>
        public string VirtualSwitchId { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Validate this action's parameters.
        /// </summary>
        /// <returns>True if <see cref="Action.ValidateParameters"/> passes.</returns>
        public override bool ValidateParameters()
        {
            // The base result is returned as is; the checks below can only add exceptions, never
            // turn the result false.
            bool valid = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace( DisplayName ))
                    throw new ActionParameterException( "Parameter: DisplayName" );
                if (string.IsNullOrWhiteSpace( VirtualSwitchId ))
                    throw new ActionParameterException( "Parameter: VirtualSwitchId" );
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
        /// <returns><see cref="CreateHypervVirtualHostPortResult"/></returns>
        public override CreateHypervVirtualHostPortResult Execute()
        {
            CreateHypervVirtualHostPortResult result = base.Execute() ?? new CreateHypervVirtualHostPortResult();

            try
            {
                IVirtualizationManagementService vmService = VirtualizationManagementProxy.Connect( ComputerName, Credential );
                // The host's own computer system is reached through the switch management
                // service's associators; First throws when nothing is found, which lands in the
                // catch below.
                Msvm_VirtualEthernetSwitchManagementService msvm = vmService.GetInstances<Msvm_VirtualEthernetSwitchManagementService>().First();
                Msvm_ComputerSystem computerSystem = vmService.GetAssociators<Msvm_ComputerSystem>( msvm.Path ).First();
                Msvm_EthernetPortAllocationSettingData externalPort = vmService.GetDefaultObjectFromPool<Msvm_EthernetPortAllocationSettingData>( "Microsoft:Hyper-V:Ethernet Connection" );
                externalPort.ElementName = DisplayName;
                // Pointing HostResource at the host computer system is what ties this port to the
                // host rather than to a guest.
                externalPort.HostResource = new[] { computerSystem.Path };
                Msvm_EthernetPortAllocationSettingData port = vmService.AddVirtualSwitchResource<Msvm_EthernetPortAllocationSettingData>( VirtualSwitchId, externalPort ).First();
                result.Port = port;
                // The switch port is looked up from the settings returned by the add call, not
                // from the externalPort template.
                Msvm_EthernetSwitchPort switchPort = vmService.GetAssociators<Msvm_EthernetSwitchPort>( port.Path ).First();
                result.Adapter = vmService.GetHostAdapter( switchPort );
            }
            catch (Exception exception)
            {
                DeploymentLog.Write( exception );
                throw;
            }

            // Reached only when no exception escaped the try block, so a failed step never yields
            // a Succeeded result.
            result.State = ResultState.Succeeded;
            return result;
        }
        #endregion
    }

}
