using System;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.Hyperv
{
    /// <summary>
    /// Host results for information on a virtual machine.
    /// </summary>
    public class CreateHypervVirtualMachineResult : ManagementActionResult
    {
        /// <summary>
        /// Gets or sets the id of the virtual machine.
        /// </summary>
        public string VirtualMachineId { get; set; }
    }

    /// <summary>
    /// Create a <see cref="CreateHypervVirtualMachine"/>.
    /// </summary>
    public class CreateHypervVirtualMachine : ManagementAction<CreateHypervVirtualMachineResult>
    {
        #region Properties

        /// <summary>
        /// Gets or sets the display name for the VM.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the number of virtual processors.
        /// </summary>
        public int CpuCount { get; set; }

        /// <summary>
        /// Gets or sets the amount of RAM in megabytes.
        /// </summary>
        public int RamSizeMb { get; set; }

        /// <summary>
        /// Gets or sets the path to the data folder.
        /// </summary>
        public string DataRoot { get; set; }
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
                // Zero and negative counts are rejected, so 1 is the smallest accepted value.
                if (CpuCount < 1)
                    throw new ActionParameterException( "Parameter: CpuCount" );
                // Values of 1 and below are rejected, so the smallest accepted RAM size is 2 MB.
                if (RamSizeMb <= 1)
                    throw new ActionParameterException( "Parameter: RamSizeMb" );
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
        /// <returns><see cref="CreateHypervVirtualMachineResult"/></returns>
        public override CreateHypervVirtualMachineResult Execute()
        {
            CreateHypervVirtualMachineResult result = base.Execute() ?? new CreateHypervVirtualMachineResult();

            try
            {
                // DataRoot is not validated and is passed through as given, even if it is null or
                // blank.
                var computerSystem = VirtualizationManagementProxy.Connect( ComputerName, Credential ).CreateVirtualMachine( DisplayName, CpuCount, RamSizeMb, DataRoot,true );
                // The Name of the created computer system is what this result reports as the
                // virtual machine id.
                result.VirtualMachineId = computerSystem.Name;
            }
            catch ( Exception exception )
            {
                DeploymentLog.Write( exception );
                // Errors whose message contains "HRESULT" are wrapped in the VmCreationFailed
                // resource message, with the original kept as the inner exception. The match is
                // case-sensitive, and all other errors are rethrown unchanged.
                if ( exception.Message.Contains( "HRESULT" ) )
                    throw new Exception( Resources.VmCreationFailed, exception );
                throw;
            }

            result.State = ResultState.Succeeded;
            return result;
        }
        #endregion
    }

}
