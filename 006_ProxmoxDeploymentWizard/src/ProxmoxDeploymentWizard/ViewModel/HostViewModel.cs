/*
 * Holds one host's name, read-only flag and its VM and ISO storage choices, each given as a list
 * of candidates plus the selected target.
 */
namespace ProxmoxDeploymentWizard.ViewModel
{
    public class HostViewModel
    {
        public string Name { get; set; }

        public bool IsReadOnly { get; set; }

        public StorageDeviceViewModel[] VMStorageDevices { get; set; }

        public StorageDeviceViewModel TargetVMStorageDevice { get; set; }

        public StorageDeviceViewModel[] ISOStorageDevices { get; set; }

        public StorageDeviceViewModel TargetISOStorageDevice { get; set; }
    }
}
