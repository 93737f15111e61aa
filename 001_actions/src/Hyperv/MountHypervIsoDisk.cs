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
    /// Host results for information on a mounted disk.
    /// </summary>
    public class MountHypervIsoDiskResult : ManagementActionResult
    {
        /// <summary>
        /// Gets or sets the <see cref="CIM_ManagedElement.InstanceId"/> of the iso disk.
        /// </summary>
        public string VirtualDvdDiskId { get; set; }
    }

    /// <summary>
    /// Create a <see cref="MountHypervIsoDisk"/>.
    /// </summary>
    public class MountHypervIsoDisk : ManagementAction<MountHypervIsoDiskResult>
    {
        #region Properties

        /// <summary>
        /// Gets or sets the id of the virtual machine with which the virtual disk drive is associated.
        /// </summary>
        public string VirtualMachineId { get; set; }

        /// <summary>
        /// Gets or sets the id of the <see cref="Msvm_VirtualDvdDrive"/>.
        /// </summary>
        public string DvdDriveId { get; set; }

        /// <summary>
        /// Gets or sets the physical path to the virtual disk file.
        /// </summary>
        public string IsoDiskPath { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Validate this action's parameters.
        /// </summary>
        /// <returns>True if <see cref="Action.ValidateParameters"/> passes.</returns>
        public override bool ValidateParameters()
        {
            // The base result is returned unless one of the three checks below throws.
            bool valid = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace( VirtualMachineId ))
                    throw new ActionParameterException( "Parameter: VirtualMachineId" );
                if (string.IsNullOrWhiteSpace( DvdDriveId ))
                    throw new ActionParameterException( "Parameter: DvdDriveId" );
                if (string.IsNullOrWhiteSpace( IsoDiskPath ))
                    throw new ActionParameterException( "Parameter: IsoDiskPath" );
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
        /// <returns><see cref="MountHypervIsoDiskResult"/></returns>
        public override MountHypervIsoDiskResult Execute()
        {
            MountHypervIsoDiskResult result = base.Execute() ?? new MountHypervIsoDiskResult();

            try
            {
                var service = VirtualizationManagementProxy.Connect( ComputerName, Credential );

                CIM_ResourceAllocationSettingData dvdDrive = service.GetVirtualMachineResource( DvdDriveId );
                // The pool default acts as a template for the DVD disk. Parent and HostResource
                // are set on it before it is added.
                Msvm_StorageAllocationSettingData dvdDisk = service.GetDefaultObjectFromPool<Msvm_StorageAllocationSettingData>( "Microsoft:Hyper-V:Virtual CD/DVD Disk" );
                // Parent ties the new disk to the drive found through DvdDriveId.
                dvdDisk.Parent = dvdDrive.Path;
                // HostResource holds a single entry, the ISO path as given. The path is checked
                // only for being blank.
                dvdDisk.HostResource = new[] { IsoDiskPath };
                // The disk is added to the machine named by VirtualMachineId. Its link to the
                // drive comes only from Parent.
                var port = service.AddVirtualMachineResource<CIM_ResourceAllocationSettingData>( VirtualMachineId, dvdDisk );
                // The InstanceId of the first returned resource is reported. First() throws if the
                // add returned nothing.
                result.VirtualDvdDiskId = port.First().InstanceId;
            }
            catch (Exception exception)
            {
                DeploymentLog.Write( exception );
                throw;
            }

            result.State = ResultState.Succeeded;
            return result;
        }
        #endregion
    }

}
