using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs
{
    /// <summary>
    /// This Class has been use for ProxmoxGuestOs
    /// </summary>
    public class CreateProxmoxVirtualMachine : ManagementAction<CreateProxmoxVirtualMachineResult>
    {
        /// <summary>
        /// Gets or sets the display name
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the virtual machine id.
        /// </summary>
        public string VirtualMachineId { get; set; }

        /// <summary>
        /// Gets or sets the CPU count
        /// </summary>
        public int CpuCount { get; set; }
        
        /// <summary>
        /// Gets or sets the CPU processor
        /// </summary>
        public string CpuProcessor { get; set; }

        /// <summary>
        /// Gets or sets the RAM count
        /// </summary>
        public int RamSizeMb { get; set; }

        /// <summary>
        ///  Gets or sets the Disk count
        /// </summary>
        public ulong DiskSizeGB { get; set; }

        /// <summary>
        /// Gets or sets the target VM storage device name
        /// </summary>
        public string TargetVMStorageDeviceName { get; set; }

        /// <summary>
        ///  Gets or sets the Iso File name
        /// </summary>
        public string IsoFileName { get; set; }

        /// <summary>
        /// Gets or sets the target ISO storage device name
        /// </summary> 
        public string TargetISOStorageDeviceName { get; set; }

        /// <summary>
        /// Gets or sets the Virtual Machine Agent.
        /// </summary>
        public string VirtualMachineAgent { get; set; }

        /// <summary>
        /// Gets or sets the Scsi Hardware.
        /// </summary>
        public string ScsiHardware { get; set; }

        /// <summary>
        /// Gets or sets the ShutDownTimeOut seconds.
        /// </summary>
        public int ShutDownTimeOut { get; set; }

        /// <summary>
        /// Gets or sets the ShutDownOrder.
        /// </summary>
        public int ShutDownOrder { get; set; }

        /// <summary>
        /// Gets or sets the Protection.
        /// </summary>
        public bool Protection { get; set; }

        /// <summary>
        /// Gets or sets the hardware model
        /// </summary>
        public string VmHardwareModel { get; set; }

        /// <summary>
        /// Gets or sets the architecture on which the VM will run.
        /// </summary>
        public string VmArchitecture { get; set; }

        /// <summary>
        /// Gets or sets the VM Memory Balloon
        /// </summary>
        public int VmMemoryBalloon { get; set; }

        /// <summary>
        /// Gets or sets the VM Bios
        /// </summary>
        public string VmBIOS { get; set; }

        /// <summary>
        /// Gets or sets the number of CPU sockets for the VM.
        /// </summary>
        public int VmSockets { get; set; }

        /// <summary>
        /// Gets or sets the start on boot 
        /// true - to start
        /// false - not to start
        /// null - ignore
        /// </summary>
        public bool? OnBoot { get; set; }

        /// <summary>
        /// Gets or sets the OStype.
        /// </summary>
        public string OStype { get; set; }

        /// <summary>
        /// Checks run in order and the first failure is logged and rethrown. Names and storages
        /// must be non-blank, CpuCount at least 1, RamSizeMb at least 2 and DiskSizeGB at least 31.
        /// </summary>
        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();
            try
            {
                if (string.IsNullOrWhiteSpace(DisplayName))
                {
                    throw new ActionParameterException("Parameter: DisplayName");
                }

                if (CpuCount < 1)
                {
                    throw new ActionParameterException("Parameter: CpuCount");
                }

                if (RamSizeMb <= 1)
                {
                    throw new ActionParameterException("Parameter: RamSizeMb");
                }

                // The bound is exclusive, so a 30 GB disk is rejected and 31 is the smallest size
                // accepted.
                if (DiskSizeGB <= 30UL)
                {
                    throw new ActionParameterException("Parameter: DiskSizeGB");
                }

                if (string.IsNullOrWhiteSpace(TargetVMStorageDeviceName))
                {
                    throw new ActionParameterException("Parameter: TargetVMStorageDeviceName");
                }

                if (string.IsNullOrWhiteSpace(IsoFileName))
                {
                    throw new ActionParameterException("Parameter: IsoFileName");
                }

                if (string.IsNullOrWhiteSpace(TargetISOStorageDeviceName))
                {
                    throw new ActionParameterException("Parameter: TargetISOStorageDeviceName");
                }
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);
                throw;
            }

            return result;
        }

        public override CreateProxmoxVirtualMachineResult Execute()
        {
            var result = base.Execute() ?? new CreateProxmoxVirtualMachineResult();
            try
            {
                // Disk spec in "storage:size" form, e.g. TargetVMStorageDeviceName "store1" and
                // DiskSizeGB 40 give "store1:40".
                var vmDiskStorage = $"{TargetVMStorageDeviceName}:{DiskSizeGB}";
                // The ISO is read from the iso folder of its storage and attached as a CD-ROM,
                // e.g. "file=isostore:iso/setup.iso,media=cdrom".
                var vmIsoStorage = $"file={TargetISOStorageDeviceName}:iso/{IsoFileName},media=cdrom";
                // Uses the same storage as the main disk, with size 1 in the same "storage:size"
                // form, raw format and the pre-enrolled keys flag set.
                var OsFileStorage = $"file={TargetVMStorageDeviceName}:1,format=raw,pre-enrolled-keys=1";
                // ShutDownOrder 2 and ShutDownTimeOut 60 give "order=2,down=60".
                var shutdownProperty = $"order={ShutDownOrder},down={ShutDownTimeOut}";
                // Both maps use index 0 only, so exactly one ISO and one disk are attached.
                Dictionary<int, string> isoProperty = new Dictionary<int, string> { { 0, vmIsoStorage } };
                Dictionary<int, string> vmdisk = new Dictionary<int, string> { { 0, vmDiskStorage } };
                // VirtualMachineId must be an integer string; int.Parse throws otherwise, and that
                // exception is logged and rethrown by the catch below. RAM is passed as a string
                // of megabytes.
                var response = ProxmoxClusterClient.GetClient().Vms.CreateVm(ComputerName, int.Parse(VirtualMachineId), DisplayName, VirtualMachineAgent, VmHardwareModel, VmArchitecture, VmMemoryBalloon, VmBIOS, CpuCount, CpuProcessor, null, VmSockets, $"{RamSizeMb}", OnBoot, OStype, Resources.VirtualMachineTag, OsFileStorage, ScsiHardware, shutdownProperty, Protection, isoProperty, null, vmdisk);
                response.Wait();
                if (response.Result.IsSuccess)
                {
                    // UPId is taken from the "Value" of the first data entry and stays null when
                    // data is empty.
                    result.UPId = response.Result.ResponseContent.data.FirstOrDefault()?.GetString("Value");
                }
                else
                {
                    throw new Exception(string.Format($"Create virtual machine - {DisplayName} : {response.Result.ReasonPhrase}"));
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                // Messages containing "HRESULT" are replaced by the generic resource message, with
                // the original kept as the inner exception. Any other exception is rethrown
                // unchanged. Both are logged first.
                if (ex.Message.Contains("HRESULT"))
                {
                    throw new Exception(Resources.VmCreationFailed, ex);
                }
                else
                {
                    throw;
                }
            }

            // Success is set only when no exception was thrown above.
            result.State = ResultState.Success;
            return result;
        }
    }
}
