/*
 * Adds between zero and four synthetic SCSI controllers to a Hyper-V virtual machine in one
 * request and returns their instance ids. ValidateParameters requires a virtual machine id and a
 * ControllersCount in the range 0 to 4, which defaults to 1 through the constructor. Execute
 * requests one default controller object per count, collects them in a list and passes the whole
 * array to AddVirtualMachineResource. The returned ids can be fed to AssignHypervStorage as its
 * ScsiControllers.
 */
using EvveVex.Integrations.Common.Management.root.virtualization.v2;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    /// <summary>
    /// Add SCSI controller to hyper-v Vm
    /// </summary>
    public class AddHypervScsiController : ManagementAction<AddHypervScsiControllerResult>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public AddHypervScsiController()
        {
            // Setting the count here means an action that never sets ControllersCount adds exactly
            // one controller.
            this.ControllersCount = 1;
        }

        /// <summary>
        /// Id of virtual machine
        /// </summary>
        public string VirtualMachineId { get; set; }

        /// <summary>
        /// Number of scsci controller to add
        /// </summary>
        public int ControllersCount { get; set; }

        /// <summary>
        /// Validate action input parameters
        /// </summary>
        public override bool ValidateParameters()
        {
            // The accepted range is 0 through 4 inclusive. For example, 4 passes, while 5 and -1
            // are rejected.
            const int MaxControllersCount = 4;

            // This base result is what the method returns; the range and id checks signal failure
            // only by throwing.
            bool valid = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(this.VirtualMachineId))
                {
                    throw new ActionParameterException("Parameter: VirtualMachineId");
                }

                if (this.ControllersCount < 0 || this.ControllersCount > MaxControllersCount)
                {
                    throw new ActionParameterException("Parameter: ControllersCount");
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
        public override AddHypervScsiControllerResult Execute()
        {
            AddHypervScsiControllerResult result = base.Execute() ?? new AddHypervScsiControllerResult();

            try
            {
                var vm_mgmt = VirtualizationManagementProxy.Connect(this.ComputerName, this.Credential);

                List<CIM_ResourceAllocationSettingData> scsi_controllers = new List<CIM_ResourceAllocationSettingData>();

                // With ControllersCount 0 the loop does not run, and an empty array is passed to
                // AddVirtualMachineResource.
                for (int i = 0; i < this.ControllersCount; i++)
                {
                    // One default object is requested on each pass, so the array holds
                    // ControllersCount entries. For example, a count of 3 gives three entries.
                    var settings = vm_mgmt.GetDefaultObjectFromPool<Msvm_ResourceAllocationSettingData>("Microsoft:Hyper-V:Synthetic SCSI Controller");
                    scsi_controllers.Add(settings);
                }

                var results = vm_mgmt.AddVirtualMachineResource(this.VirtualMachineId, scsi_controllers.ToArray());
                // Ids are listed in the order the proxy returns the added resources.
                result.Controllers = results.Select(c => c.InstanceId).ToArray();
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
