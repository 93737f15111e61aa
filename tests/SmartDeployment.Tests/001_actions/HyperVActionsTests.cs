using System;
using System.Collections.Generic;
using EvveVex.Integrations.Common.Management;
using EvveVex.SmartDeployment.Actions.GuestOs;
using EvveVex.SmartDeployment.Actions.Hyperv;
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Common;
using Xunit;

namespace SmartDeployment.Tests.HyperVActions
{
    /// <summary>
    /// The Hyper-V guest OS actions. Hyper-V can't be had here: what runs is what the actions decide before
    /// they reach the host, and that they reach it through the WMI of the Integrations.Common stand-in.
    /// </summary>
    public class HyperVActionsTests
    {
        static readonly Dictionary<string, Func<bool>> Validations = new Dictionary<string, Func<bool>>
        {
            ["AddressOnParent"] = () => new AddHypervDiskDrive { VirtualMachineId = "vm", ScsiControllerId = "scsi", AddressOnParent = 64 }.ValidateParameters(),
            ["CpuCount"] = () => new CreateHypervVirtualMachine { DisplayName = "vm1", CpuCount = 0, RamSizeMb = 2048 }.ValidateParameters(),
            ["RamSizeMb"] = () => new CreateHypervVirtualMachine { DisplayName = "vm1", CpuCount = 2, RamSizeMb = 1 }.ValidateParameters(),
            ["MaxSizeBytes"] = () => new CreateHypervVirtualHardDisk { Path = @"C:\vm1.vhdx", MaxSizeBytes = 1 }.ValidateParameters(),
            ["ExternalPortId"] = () => new CreateHypervVirtualSwitch { DisplayName = "switch1", BandwidthReservationMode = BandwidthReservationMode.Weight }.ValidateParameters(),
            ["IsoDiskPath"] = () => new MountHypervIsoDisk { VirtualMachineId = "vm", DvdDriveId = "dvd" }.ValidateParameters(),
            ["Resources"] = () => new RemoveHypervVirtualMachineResource { VirtualMachineId = "vm" }.ValidateParameters(),
            ["DataRoot"] = () => new VirtualMachinePrerequisite { Name = "vm1", DataRoot = " " }.ValidateParameters(),
        };

        [Theory]
        [InlineData("AddressOnParent")]
        [InlineData("CpuCount")]
        [InlineData("RamSizeMb")]
        [InlineData("MaxSizeBytes")]
        [InlineData("ExternalPortId")]
        [InlineData("IsoDiskPath")]
        [InlineData("Resources")]
        [InlineData("DataRoot")]
        public void Refuses_a_parameter_out_of_its_rule(string parameter)
        {
            var exception = Assert.Throws<ActionParameterException>(() => Validations[parameter]());
            Assert.Equal("Parameter: " + parameter, exception.Message);
        }

        [Fact]
        public void Creating_a_virtual_machine_goes_to_the_hosts_WMI_and_passes_on_what_is_not_a_WMI_error()
        {
            var action = new CreateHypervVirtualMachine { ComputerName = "hv1", DisplayName = "vm1", CpuCount = 2, RamSizeMb = 2048, DataRoot = @"C:\VMs" };

            // Valid parameters: the action connects to root\virtualization\v2, which only Windows has; an error without
            // an HRESULT is not turned into "VM creation failed".
            Assert.Throws<PlatformNotSupportedException>(() => action.Execute());
        }
    }
}
