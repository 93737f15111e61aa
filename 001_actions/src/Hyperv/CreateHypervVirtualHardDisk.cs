using System;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.Hyperv
{
    /// <summary>
    /// Host results for information on a virtual hard disk.
    /// </summary>
    public class CreateHypervVirtualHardDiskResult : ManagementActionResult
    {
    }

    /// <summary>
    /// Create a <see cref="CreateHypervVirtualHardDisk"/>.
    /// </summary>
    public class CreateHypervVirtualHardDisk : ManagementAction<CreateHypervVirtualHardDiskResult>
    {
        #region Properties

        /// <summary>
        /// Gets or sets the path to the disk file.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the maximum size in bytes of the disk file.
        /// </summary>
        public ulong MaxSizeBytes { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Validate this action's parameters.
        /// </summary>
        /// <returns>True if <see cref="Action.ValidateParameters"/> passes.</returns>
        public override bool ValidateParameters()
        {
            // The base result is returned as is. The checks below report a bad parameter by
            // throwing, never by returning false.
            bool valid = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace( Path ))
                    throw new ActionParameterException( "Parameter: Path" );
                // MaxSizeBytes is unsigned, so this rejects only 0 and 1. Any size of 2 bytes or
                // more passes.
                if (MaxSizeBytes <= 1)
                    throw new ActionParameterException( "Parameter: MaxSizeBytes" );
            }
            catch (Exception exception)
            {
                // The failure is logged and then rethrown unchanged, so the caller still receives
                // the ActionParameterException.
                DeploymentLog.Write( exception );
                throw;
            }

            return valid;
        }

        /// <summary>
        /// Invoke the steps of this action.
        /// </summary>
        /// <returns><see cref="CreateHypervVirtualHardDiskResult"/></returns>
        public override CreateHypervVirtualHardDiskResult Execute()
        {
            // If the base returns null, a new result is used so that State can still be set below.
            CreateHypervVirtualHardDiskResult result = base.Execute() ?? new CreateHypervVirtualHardDiskResult();

            try
            {
                VirtualizationManagementProxy.Connect( ComputerName, Credential ).CreateVirtualHardDisk( Path, MaxSizeBytes );
            }
            catch (Exception exception)
            {
                DeploymentLog.Write( exception );
                throw;
            }

            // This line is reached only when the disk call did not throw.
            result.State = ResultState.Succeeded;
            return result;
        }
        #endregion
    }
}
