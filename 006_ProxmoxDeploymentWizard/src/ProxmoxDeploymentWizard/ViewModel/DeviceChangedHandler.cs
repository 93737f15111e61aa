/*
 * Callback that receives a StorageDeviceItem together with EventArgs.
 */
using System;
namespace ProxmoxDeploymentWizard.ViewModel
{
    public delegate void DeviceChangedHandler(StorageDeviceItem deviceItem, EventArgs e);
}
