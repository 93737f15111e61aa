/*
 * Bindable model of one host's network setup: its name, a read-only flag, physical adapters, two
 * bridge lists and its network bindings. Only AdapterSwitches, BindingSwitches and NetworkBindings
 * raise change notifications when set, so reassigning Name, IsReadOnly or PhysicalAdapters after
 * binding does not refresh the view. Replacing one of the notifying arrays refreshes it, but
 * editing their elements in place does not.
 */
using EvveVex.SmartDeployment.Clients.Common.WpfHelper;
using EvveVex.SmartDeployment.Engine.Common.Validation;
using EvveVex.SmartDeployment.Extensions;
using ProxmoxDeploymentWizard.Model;
using ProxmoxDeploymentWizard.Properties;
using ProxmoxDeploymentWizard.ViewModel.Template;

namespace ProxmoxDeploymentWizard.ViewModel
{
    public class HostNetworkViewModel : BindableBase
    {
        public string Name { get; set; }
        public bool IsReadOnly { get; set; }

        public PhysicalAdapterViewModel[] PhysicalAdapters { get; set; }

        private LinuxBridgeViewModel[] _adapterSwitches;
        public LinuxBridgeViewModel[] AdapterSwitches
        {
            get { return _adapterSwitches; }
            set { _adapterSwitches = value; RaisePropertyChanged(nameof(AdapterSwitches)); }
        }

        private LinuxBridgeViewModel[] _bindingSwitches;
        public LinuxBridgeViewModel[] BindingSwitches
        {
            get { return _bindingSwitches; }
            set { _bindingSwitches = value; RaisePropertyChanged(nameof(BindingSwitches)); }
        }

        private NetworkBindingViewModel[] _networkBindings;
        public NetworkBindingViewModel[] NetworkBindings
        {
            get { return _networkBindings; }
            set { _networkBindings = value; RaisePropertyChanged(nameof(NetworkBindings)); }
        }

    }

}
