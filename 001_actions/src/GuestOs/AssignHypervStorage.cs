/*
 * Passes available host storage through to a Hyper-V virtual machine as physical disk drives
 * spread across the given SCSI controllers. ValidateParameters requires a virtual machine id and a
 * non-null controller id array. Execute resolves each controller, takes up to 64 storage items per
 * controller, and builds one default physical disk drive object per item. Each object gets a
 * controller as its Parent, a slot as its AddressOnParent and the storage path as its
 * HostResource. All of them are added in one call, and the result carries no ids.
 */
using EvveVex.Integrations.Common.Management.root.virtualization.v2;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    /// <summary>
    /// Assign available storage on hyper-v host to VM
    /// </summary>
    public class AssignHypervStorage : ManagementAction<AssignHypervStorageResult>
    {
        /// <summary>
        /// This limit is used twice: to cap how much storage is taken, and to split the storage
        /// index into a controller index and a slot.
        /// </summary>
        private const int MaxDiskDrivesPerScsiController = 64;

        /// <summary>
        /// Id of virtual machine
        /// </summary>
        public string VirtualMachineId { get; set; }

        /// <summary>
        /// List of SCSI controllers ids
        /// </summary>
        public string[] ScsiControllers { get; set; }

        /// <summary>
        /// Validate action input parameters
        /// </summary>
        public override bool ValidateParameters()
        {
            bool valid = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(this.VirtualMachineId))
                {
                    throw new ActionParameterException("Parameter: VirtualMachineId");
                }

                // Only null is rejected. An empty array passes, and then Take(0) yields no
                // storage, so an empty array is passed to AddVirtualMachineResource.
                if (this.ScsiControllers == null)
                {
                    throw new ActionParameterException("Parameter: ScsiControllers");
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
        public override AssignHypervStorageResult Execute()
        {
            AssignHypervStorageResult result = base.Execute() ?? new AssignHypervStorageResult();

            try
            {
                var service = VirtualizationManagementProxy.Connect(this.ComputerName, this.Credential);

                // Controllers are resolved in the order given, and that order decides which
                // controller fills first.
                var controller_res = this.ScsiControllers.Select(ctrl => service.GetVirtualMachineResource(ctrl)).ToArray();
                // Storage beyond the total capacity is not assigned. For example, 2 controllers
                // allow at most 128 items, so a 150th item is skipped.
                var storage = service.GetAvailableStorage().Take(controller_res.Length * MaxDiskDrivesPerScsiController).ToArray();

                List<CIM_ResourceAllocationSettingData> disks = new List<CIM_ResourceAllocationSettingData>();

                for (int i = 0; i < storage.Length; i++)
                {
                    Msvm_ResourceAllocationSettingData disk = service.GetDefaultObjectFromPool<Msvm_ResourceAllocationSettingData>("Microsoft:Hyper-V:Physical Disk Drive");
                    // Integer division picks the controller. For example, i = 70 gives index 70 /
                    // 64 = 1, which is the second controller.
                    disk.Parent = controller_res[i / MaxDiskDrivesPerScsiController].Path;
                    // The remainder gives the slot within that controller. For example, i = 70
                    // gives slot 6, and i = 63 gives slot 63 on the first controller.
                    disk.AddressOnParent = string.Format("{0}", i % MaxDiskDrivesPerScsiController);
                    // The storage item's management path is what binds the drive to that piece of
                    // host storage.
                    disk.HostResource = new string[] { storage[i].Path };

                    disks.Add(disk);
                }

                // Every drive goes in one request, and the returned resources are not read.
                service.AddVirtualMachineResource(this.VirtualMachineId, disks.ToArray());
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
