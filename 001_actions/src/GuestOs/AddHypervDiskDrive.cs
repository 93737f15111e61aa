/*
 * Attaches a synthetic disk drive to a given SCSI controller of a Hyper-V virtual machine and
 * reports the new drive's instance id. ValidateParameters requires a virtual machine id, a
 * controller id and a slot number from 0 to 63. Execute connects to the host and looks up the
 * controller resource. It then takes a default disk drive object from the resource pool, points
 * its Parent at the controller's path and its AddressOnParent at the slot, and adds it to the
 * virtual machine. The returned DiskDriveId is the kind of id AddHypervVirtualHardDisk resolves to
 * find the drive it attaches a disk to.
 */
using EvveVex.Integrations.Common.Management.root.virtualization.v2;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;
using System;
using System.Linq;
using System.Management;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    /// <summary>
    /// Add disk drive to hyper-v Vm
    /// </summary>
    public class AddHypervDiskDrive : ManagementAction<AddHypervDiskDriveResult>
    {
        /// <summary>
        /// Id of virtual machine
        /// </summary>
        public string VirtualMachineId { get; set; }

        /// <summary>
        /// Id of scsi controller
        /// </summary>
        public string ScsiControllerId { get; set; }

        /// <summary>
        /// Scsi controller address
        /// </summary>
        public int AddressOnParent { get; set; }

        /// <summary>
        /// Validate action input parameters
        /// </summary>
        public override bool ValidateParameters()
        {
            // Valid slots run from 0 through 63. For example, 63 is accepted, while 64 and -1 are
            // rejected.
            const int MaxEntriesPerScsiController = 64;

            // The base result is returned unless one of the checks below throws; a failing check
            // raises an exception rather than returning false.
            bool valid = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(this.VirtualMachineId))
                {
                    throw new ActionParameterException("Parameter: VirtualMachineId");
                }

                if (string.IsNullOrWhiteSpace(this.ScsiControllerId))
                {
                    throw new ActionParameterException("Parameter: ScsiControllerId");
                }

                if (this.AddressOnParent < 0 || this.AddressOnParent >= MaxEntriesPerScsiController)
                {
                    throw new ActionParameterException("Parameter: AddressOnParent");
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
        public override AddHypervDiskDriveResult Execute()
        {
            AddHypervDiskDriveResult result = base.Execute() ?? new AddHypervDiskDriveResult();

            try
            {
                var vm_mgmt = VirtualizationManagementProxy.Connect(this.ComputerName, this.Credential);

                // The controller is resolved first because its Path becomes the new drive's
                // Parent, which places the drive on that controller.
                CIM_ResourceAllocationSettingData scsi_controller = vm_mgmt.GetVirtualMachineResource(this.ScsiControllerId);
                Msvm_ResourceAllocationSettingData diskdrive = vm_mgmt.GetDefaultObjectFromPool<Msvm_ResourceAllocationSettingData>("Microsoft:Hyper-V:Synthetic Disk Drive");
                diskdrive.Parent = scsi_controller.Path;
                // AddressOnParent is text, so the slot number is written as decimal; for example,
                // slot 5 becomes "5".
                diskdrive.AddressOnParent = string.Format("{0}", this.AddressOnParent);

                var results = vm_mgmt.AddVirtualMachineResource(this.VirtualMachineId, new CIM_ResourceAllocationSettingData[] { diskdrive });
                // Only one resource was added, so First takes its instance id; if the proxy
                // returns an empty sequence, First throws InvalidOperationException, which is
                // logged and rethrown.
                result.DiskDriveId = results.First().InstanceId;
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            // Completed is set only when every step above has finished without an exception.
            result.State = ResultState.Completed;
            return result;
        }
    }
}
