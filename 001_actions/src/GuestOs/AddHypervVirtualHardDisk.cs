/*
 * Attaches a virtual hard disk file to an existing disk drive of a Hyper-V virtual machine and
 * returns the new disk's instance id. ValidateParameters requires non-blank virtual machine id,
 * disk drive id and file path. Execute resolves the disk drive, such as one added by
 * AddHypervDiskDrive, and takes a default virtual hard disk object from the resource pool. It sets
 * that object's Parent to the drive's path and its HostResource to the file path, then adds it to
 * the virtual machine. Any exception is logged and rethrown.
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
    /// Add virtual hard disk to hyper-v VM
    /// </summary>
    public class AddHypervVirtualHardDisk : ManagementAction<AddHypervVirtualHardDiskResult>
    {
        /// <summary>
        /// Id of virtual machine
        /// </summary>
        public string VirtualMachineId { get; set; }

        /// <summary>
        /// Id of disk drive
        /// </summary>
        public string DiskDriveId { get; set; }

        /// <summary>
        /// Path to VHD file
        /// </summary>
        public string VirtualHardDiskPath { get; set; }

        /// <summary>
        /// Validate action input parameters
        /// </summary>
        public override bool ValidateParameters()
        {
            // The base result flows through unchanged; each missing parameter below throws instead
            // of setting this to false.
            bool valid = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(this.VirtualMachineId))
                {
                    throw new ActionParameterException("Parameter: VirtualMachineId");
                }

                if (string.IsNullOrWhiteSpace(this.DiskDriveId))
                {
                    throw new ActionParameterException("Parameter: DiskDriveId");
                }

                if (string.IsNullOrWhiteSpace(this.VirtualHardDiskPath))
                {
                    throw new ActionParameterException("Parameter: VirtualHardDiskPath");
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
        public override AddHypervVirtualHardDiskResult Execute()
        {
            AddHypervVirtualHardDiskResult result = base.Execute() ?? new AddHypervVirtualHardDiskResult();

            try
            {
                var vm_mgmt = VirtualizationManagementProxy.Connect(this.ComputerName, this.Credential);

                // The drive is resolved first because its Path, not its id, is what links the disk
                // to the drive through Parent.
                CIM_ResourceAllocationSettingData disk_drive = vm_mgmt.GetVirtualMachineResource(this.DiskDriveId);
                // The disk object comes from the virtual hard disk storage pool as a storage
                // allocation settings object, unlike the drive objects used in the other actions.
                Msvm_StorageAllocationSettingData disk = vm_mgmt.GetDefaultObjectFromPool<Msvm_StorageAllocationSettingData>("Microsoft:Hyper-V:Virtual Hard Disk");
                disk.Parent = disk_drive.Path;
                // HostResource is an array; here it holds only the one file path given.
                disk.HostResource = new[] { this.VirtualHardDiskPath };

                var results = vm_mgmt.AddVirtualMachineResource(this.VirtualMachineId, new CIM_ResourceAllocationSettingData[] { disk });
                // The first returned resource is the one disk just added; First throws if the
                // proxy returns none.
                result.VirtualHardDiskId = results.First().InstanceId;
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            result.State = ResultState.Completed;
            return result;
        }
    }
}
