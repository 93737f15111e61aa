using System;
using System.Linq;
using EvveVex.Integrations.Common.Management.root.virtualization.v2;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.Hyperv
{
    /// <summary>
    /// Host results for information on a guest network adapter.
    /// </summary>
    public class GetHypervGuestNetworkAdapterResult : ManagementActionResult
    {
        /// <summary>
        /// Gets or sets the <see cref="Msvm_GuestNetworkAdapterConfiguration"/> resource.
        /// </summary>
        public Msvm_GuestNetworkAdapterConfiguration GuestNetworkAdapter { get; set; }
    }

    /// <summary>
    /// Get a <see cref="GetHypervGuestNetworkAdapter"/>.
    /// </summary>
    public class GetHypervGuestNetworkAdapter : ManagementAction<GetHypervGuestNetworkAdapterResult>
    {
        #region Properties

        /// <summary>
        /// Gets or sets the id of the virtual machine with which the network adapter is associated.
        /// </summary>
        public string VirtualMachineId { get; set; }

        /// <summary>
        /// Gets or sets the id of the port whose <see cref="Msvm_GuestNetworkAdapterConfiguration"/> is retrieved.
        /// </summary>
        public string PortId { get; set; }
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
                // Both ids must be non-blank, even though the lookup below uses PortId alone.
                if (string.IsNullOrWhiteSpace( VirtualMachineId ))
                    throw new ActionParameterException( "Parameter: VirtualMachineId" );
                if (string.IsNullOrWhiteSpace( PortId ))
                    throw new ActionParameterException( "Parameter: PortId" );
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
        /// <returns><see cref="GetHypervGuestNetworkAdapterResult"/></returns>
        public override GetHypervGuestNetworkAdapterResult Execute()
        {
            GetHypervGuestNetworkAdapterResult result = base.Execute() ?? new GetHypervGuestNetworkAdapterResult();

            try
            {
                var managementService = VirtualizationManagementProxy.Connect( ComputerName, Credential );

                // PortId resolves to a resource allocation setting. Its Path is the key for the
                // association query below.
                CIM_ResourceAllocationSettingData port = managementService.GetVirtualMachineResource( PortId );
                // First() throws InvalidOperationException if the port has no associated guest
                // network adapter configuration. The catch below logs that exception and rethrows
                // it.
                result.GuestNetworkAdapter = managementService.GetAssociators<Msvm_GuestNetworkAdapterConfiguration>( port.Path ).First();
            }
            catch (Exception exception)
            {
                DeploymentLog.Write( exception );
                throw;
            }

            // Succeeded is set only after an adapter configuration was found.
            result.State = ResultState.Succeeded;
            return result;
        }
        #endregion
    }

}
