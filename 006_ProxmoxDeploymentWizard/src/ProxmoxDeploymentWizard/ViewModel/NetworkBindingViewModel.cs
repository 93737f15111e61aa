/*
 * Plain holder pairing a network and a Linux bridge with a static IP, VLAN id, initiator IP and
 * expert-mode flag; its auto-properties raise no change notifications.
 */
using EvveVex.SmartDeployment.Clients.Common.WpfHelper;

namespace ProxmoxDeploymentWizard.ViewModel
{
    public class NetworkBindingViewModel : BindableBase
    {
        public NetworkViewModel Network { get; set; }
        public LinuxBridgeViewModel LinuxBridge { get; set; }
        public bool UseExpertMode { get; set; }
        public string StaticIp { get; set; }
        public int VlanId { get; set; }
        public string InitiatorIP { get; set; }


    }
}
