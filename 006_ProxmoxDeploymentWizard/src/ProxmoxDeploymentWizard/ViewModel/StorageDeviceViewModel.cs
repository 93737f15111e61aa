/*
 * Names a storage device and links back to the host that owns it.
 */
namespace ProxmoxDeploymentWizard.ViewModel
{
    public class StorageDeviceViewModel
    {
        public HostViewModel Host { get; set; }

        public string Name { get; set; }
    }
}
