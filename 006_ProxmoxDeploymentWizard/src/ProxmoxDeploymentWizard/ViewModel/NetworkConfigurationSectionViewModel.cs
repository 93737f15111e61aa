/*
 * A wizard page view model that edits per-host Linux bridges and cluster-wide networks, then
 * writes them back into a Proxmox guest OS configuration. SetValues builds host and network view
 * models from the Cluster singleton's configuration. The add and remove commands then rewrite the
 * hosts' bridge and binding arrays. ValidateFields and ValidateSectionAdditional gate saving, and
 * SaveConfiguration rebuilds bridges, bindings, custom ports, networks and adapter links. Each
 * host holds one NetworkBindingViewModel per network, and every network view model is given the
 * same Hosts array and selected host. Collections are replaced with new arrays rather than changed
 * in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveVex.Integrations.Common.Core;
using EvveVex.SmartDeployment.Clients.Common.WpfHelper;
using EvveVex.SmartDeployment.Engine.Common.Validation;
using EvveVex.SmartDeployment.Templates.Helpers;
using EvveVex.SmartDeployment.Templates.ProxmoxGuestOS;
using EvveVex.SmartDeployment.Templates.ProxmoxGuestOS.XmlTemplate;
using ProxmoxDeploymentWizard.Model;
using ProxmoxDeploymentWizard.ViewModel.Template;

namespace ProxmoxDeploymentWizard.ViewModel
{
    public class NetworkConfigurationSectionViewModel : ConfigurationSectionViewModel
    {
        #region Commands

        public RelayCommand NetworkConfigAddLinuxBridgeCommand { get; set; }

        public RelayCommand NetworkConfigRemoveLinuxBridgeCommand { get; set; }

        public RelayCommand NetworkConfigAddNetworkBindingCommand { get; set; }

        public RelayCommand NetworkConfigRemoveNetworkBindingCommand { get; set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// Read only by the remove-bridge command; a null or read-only selection makes that command
        /// do nothing.
        /// </summary>
        public LinuxBridgeViewModel SelectedLinuxBridge { get; set; }
        /// <summary>
        /// Read only by the remove-network command, which uses the selection's Network.Id to decide
        /// what to delete.
        /// </summary>
        public NetworkBindingViewModel SelectedNetworkBinding { get; set; }

        #endregion

        #region Constructor

        public NetworkConfigurationSectionViewModel() : base(WizardPage.NetworkConfigurationWindow,
            Properties.Resources.NetworkConfigDisplayName)
        {
            // The commands are created only after the base initialization has run.
            InitializeBase();
            Initialize();
        }

        private void Initialize()
        {
            // No command is given a CanExecute check, so each handler guards against a missing
            // host or selection itself.
            NetworkConfigAddLinuxBridgeCommand = new RelayCommand(NetworkConfigAddLinuxBridge);
            NetworkConfigRemoveLinuxBridgeCommand = new RelayCommand((NetworkConfigRemoveLinuxBridge));
            NetworkConfigAddNetworkBindingCommand = new RelayCommand(NetworkConfigAddNetworkBinding);
            NetworkConfigRemoveNetworkBindingCommand = new RelayCommand(NetworkConfigRemoveNetworkBinding);
        }


        #endregion

        #region Public Properties

        private HostNetworkViewModel[] _hosts;

        /// <summary>
        /// A new array is pushed into every network view model, so all of them share one hosts
        /// array. Networks must already be non-null, because the foreach would throw
        /// NullReferenceException on a null array.
        /// </summary>
        public HostNetworkViewModel[] Hosts
        {
            get => _hosts;
            set
            {
                if (_hosts != value)
                {
                    _hosts = value;
                    RaisePropertyChanged();
                    foreach(var vm in Networks)
                        vm.Hosts = value;
                }
            }
        }

        private NetworkViewModel[] _networks;

        /// <summary>
        /// Unlike Hosts, this setter does not push hosts or the selected host into the new
        /// networks. Callers such as NetworkConfigAddNetworkBinding set those on each new network
        /// themselves.
        /// </summary>
        public NetworkViewModel[] Networks
        {
            get => _networks;
            set
            {
                if (_networks != value)
                {
                    _networks = value;
                    RaisePropertyChanged();
                }
            }
        }

        private HostNetworkViewModel _selectedHost;

        /// <summary>
        /// Changing the host also changes CanEditSelectedHostNetwork, so both notifications are
        /// raised, and every network is pointed at the new host.
        /// </summary>
        public HostNetworkViewModel SelectedHost
        {
            get => _selectedHost;
            set
            {
                if (_selectedHost != value)
                {
                    _selectedHost = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(nameof(CanEditSelectedHostNetwork));

                    foreach (var vm in Networks)
                        vm.SelectedHost = value;
                }
            }
        }

        /// <summary>
        /// Dereferences _selectedHost without a null check, so it must only be read once a host is
        /// selected.
        /// </summary>
        public bool CanEditSelectedHostNetwork => CanEditVmResources && !_selectedHost.IsReadOnly;

        /// <summary>
        /// Descriptions of every NetworkType except None, in enum declaration order. A network's
        /// Type holds one of these strings, and SaveConfiguration turns it back into the enum with
        /// GetValueByDescription.
        /// </summary>
        public string[] NetworkTypes => Enum.GetValues(typeof(NetworkType))
            .Cast<NetworkType>()
            .Where(t => t != NetworkType.None)
            .Select(t => t.GetDescription()).ToArray();


        #endregion
        #region Private Methods

        /// <summary>
        /// Adds a new, editable bridge to the selected host only. Its name comes from
        /// NetworkName.GetNextName, fed with the host's existing bridge names and the configured
        /// default name. Its Id is an upper-case GUID.
        /// </summary>
        private void NetworkConfigAddLinuxBridge(object obj)
        {
            if (_selectedHost == null)
                return;

            var name = NetworkName.GetNextName(
                _selectedHost.AdapterSwitches.Select(item => item.Name)
                    .ToArray(), Properties.Settings.Default.NewVirtualBridgeName);

            var newAdapterSwitch = new LinuxBridgeViewModel
            {
                Name = name,
                Id = Guid.NewGuid().ToString().ToUpper(),
                IsReadOnly = false,
                SelectedAdapters = new System.Collections.ObjectModel.ObservableCollection<PhysicalAdapterViewModel>()
            };
            // Hooking ErrorChanged lets the save command re-evaluate whether it can run whenever
            // this bridge's validation error changes.
            newAdapterSwitch.ErrorChanged += SaveConfigSectionCommand.RaiseCanExecuteChanged;

            // The array is copied to a list and then reassigned, so the host receives a new array
            // instead of an altered one.
            var items = _selectedHost.AdapterSwitches.ToList();
            items.Add(newAdapterSwitch);

            _selectedHost.AdapterSwitches = items.ToArray();


            // BindingSwitches gets its own array holding the same bridge instances as
            // AdapterSwitches.
            _selectedHost.BindingSwitches = items.ToArray();
        }

        /// <summary>
        /// Only bridges the user created or that are not read-only can be removed, and only from
        /// the selected host.
        /// </summary>
        private void NetworkConfigRemoveLinuxBridge(object obj)
        {
            if (_selectedHost == null)
                return;

            if (SelectedLinuxBridge == null || SelectedLinuxBridge.IsReadOnly)
                return;

            // Bindings that point at the bridge are detached first, so no binding keeps a
            // reference to a bridge that no longer exists. This match uses ordinal, case-sensitive
            // string equality on Id.
            var bindingsOnLinuxBridge = _selectedHost.NetworkBindings
                .Where(item => item.LinuxBridge?.Id == SelectedLinuxBridge.Id);

            foreach (var networkBinding in bindingsOnLinuxBridge)
                networkBinding.LinuxBridge = null;

            // Keeps every bridge whose Id differs from the selection's, comparing ordinally and
            // ignoring case.
            var items = _selectedHost.AdapterSwitches
                .Where(lBridge => !string.Equals(lBridge.Id, SelectedLinuxBridge.Id,
                    StringComparison.OrdinalIgnoreCase)).ToList();

            _selectedHost.AdapterSwitches = items.ToArray();

            _selectedHost.BindingSwitches = items.ToArray();
        }

        /// <summary>
        /// Creates a network for the whole cluster, not for one host. It checks only that _hosts is
        /// non-null; _networks must also be non-null. A new network defaults to the NAT type
        /// description, with empty range, DNS and gateway text.
        /// </summary>
        private void NetworkConfigAddNetworkBinding(object obj)
        {
            if (_hosts == null)
                return;

            var name = NetworkName.GetNextName(
                _networks.Select(item => item.Name)
                    .ToArray(), Properties.Settings.Default.NewNetworkName);

            var network = new NetworkViewModel
            {
                Name = name,
                Type = NetworkType.NAT.GetDescription(),
                IpRange = string.Empty,
                DnsServers = string.Empty,
                DefaultGateway = string.Empty,
                Id = Guid.NewGuid().ToString().ToUpper()
            };
            network.ErrorChanged += SaveConfigSectionCommand.RaiseCanExecuteChanged;

            var networks = _networks.ToList();
            networks.Add(network);

            Networks = networks.ToArray();

            // Every host gets a binding for the new network with no bridge assigned, which keeps
            // the rule of one binding per network per host.
            foreach (var host in _hosts)
            {
                var bindings = host.NetworkBindings.ToList();
                bindings.Add(new NetworkBindingViewModel
                {
                    Network = network
                });
                host.NetworkBindings = bindings.ToArray();
            }

            // Selected host, expert mode and hosts are set only after every host already has a
            // binding for this network.
            network.SelectedHost = _selectedHost;
            network.UseExpertMode = true;
            network.Hosts = _hosts;
        }

        /// <summary>
        /// Removing a binding removes its network from the cluster list and that network's binding
        /// from every host, not just from the selected host.
        /// </summary>
        private void NetworkConfigRemoveNetworkBinding(object obj)
        {
            if (_hosts == null)
                return;

            if (SelectedNetworkBinding == null)
                return;

            var id = SelectedNetworkBinding.Network.Id;

            Networks = _networks.Where(network => !string.Equals(network.Id, id,
                StringComparison.OrdinalIgnoreCase)).ToArray();

            foreach (var host in _hosts)
                host.NetworkBindings = host.NetworkBindings
                    .Where(networkBinding => !string.Equals(networkBinding.Network.Id, id,
                        StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        #endregion

        #region Validation Functions

        /// <summary>
        /// Passes only if no network has a non-whitespace Error and no bridge on any host has a
        /// non-empty Error. Networks use IsNullOrWhiteSpace and bridges use IsNullOrEmpty. Empty
        /// collections pass.
        /// </summary>
        protected override bool ValidateFields(object obj)
        {
            if (_networks.All(network => string.IsNullOrWhiteSpace(network.Error)))
                return _hosts.All(
                        host => host.AdapterSwitches.All(
                            lBridge => string.IsNullOrEmpty(
                                lBridge.Error))
                    );
            return false;
        }

        /// <summary>
        /// Rejects the section when one physical adapter is assigned to two bridges on the same
        /// host. For example, bridge A holds {eth0, eth1} and bridge B holds {eth1}: when B is
        /// checked, eth1 is already in usedAdapters, so a message box appears and false is
        /// returned. The list is reset for each host, so adapters are never compared across hosts.
        /// </summary>
        protected override bool ValidateSectionAdditional()
        {
            foreach (var host in _hosts)
            {
                var usedAdapters = new List<PhysicalAdapterViewModel>();
                foreach (var bridge in host.AdapterSwitches)
                {
                    // Contains uses the view model's Equals. SetValues gives SelectedAdapters the
                    // same instances as host.PhysicalAdapters, so the same adapter matches itself.
                    if (bridge.SelectedAdapters.Where(x => usedAdapters.Contains(x)).Any())
                    {
                        MessageBoxService.Show(
                            Properties.Resources.NetConfigSelectedAdaptersOverlap,
                            DisplayName,
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Hand);

                        return false;
                    }

                    usedAdapters.AddRange(bridge.SelectedAdapters);
                }
            }

            return true;
        }
        #endregion


        #region Configuration Functions
        /// <summary>
        /// Each host's rebuilt bridges, bindings and custom ports are collected into these lists.
        /// Meanwhile that host's old entries are filtered out of config. At the end, the collected
        /// lists are appended to whatever remains.
        /// </summary>
        protected override void SaveConfiguration(IProxmoxGuestOsConfiguration config)
        {
            var bridges = new List<NetworkBridgeConfiguration>();
            var networkBindings = new List<NetworkBinding>();
            var customPorts = new List<CustomPortConfiguration>();

            foreach (var host in _hosts)
            {
                var newBridges = host.AdapterSwitches.Select(lBridge =>
                {
                    // The previous entry is looked up by host name and bridge Id so that
                    // IsReadOnly, IsActive, IsManagement and VlanAware carry over; bridges with no
                    // previous entry get false for all four. Read-only view models are saved as
                    // Existing and all others as Set.
                    var oldBridge = config.NetworkBridges.FirstOrDefault(
                        bridge => bridge.HypervisorId.Equals(host.Name, StringComparison.OrdinalIgnoreCase)
                                  && bridge.Id.Equals(lBridge.Id, StringComparison.OrdinalIgnoreCase));

                    return new NetworkBridgeConfiguration
                    {
                        HypervisorId = host.Name,
                        Id = lBridge.Id,
                        InventoryId = lBridge.InventoryId,
                        Name = lBridge.Name,
                        IsReadOnly = oldBridge?.IsReadOnly ?? false,
                        IsActive = oldBridge?.IsActive ?? false,
                        IsManagement = oldBridge?.IsManagement ?? false,
                        VlanAware = oldBridge?.VlanAware ?? false,
                        Operation = lBridge.IsReadOnly
                            ? ConfigurationOperation.Existing
                            : ConfigurationOperation.Set
                    };
                }).ToList();

                // ToList has already run the lookup above, so the old entries were read before the
                // next statement removes them.
                bridges.AddRange(newBridges);

                // Drops this host's bridges from config using ordinal, case-sensitive != on
                // HypervisorId.
                config.NetworkBridges = config.NetworkBridges
                    .Where(bridge => bridge.HypervisorId != host.Name).ToArray();


                // NetworkBridgeId is null for a binding with no bridge.
                var newBindings =
                    host.NetworkBindings.Select(networkBinding => new NetworkBinding
                    {
                        HypervisorId = host.Name,
                        NetworkName = networkBinding.Network.Name,
                        NetworkBridgeId = networkBinding.LinuxBridge?.Id
                    }).ToList();

                networkBindings.AddRange(newBindings);

                // If config.NetworkBindings is null it stays null here; the final assignment falls
                // back to the new list alone.
                config.NetworkBindings = config.NetworkBindings
                    ?.Where(networkbinding => networkbinding.HypervisorId != host.Name)
                    .ToArray();


                // Only expert-mode bindings become custom ports. IPAddress.Parse throws
                // FormatException on malformed StaticIp or InitiatorIP text.
                var newCustomPorts =
                    host.NetworkBindings.Where(networkBinding => networkBinding.UseExpertMode).Select(
                        networkBinding => new CustomPortConfiguration()
                        {
                            HypervisorId = host.Name,
                            NetworkName = networkBinding.Network.Name,
                            UseExpertMode = networkBinding.UseExpertMode,
                            IpAddress = !string.IsNullOrEmpty(networkBinding.StaticIp)
                                ? System.Net.IPAddress.Parse(networkBinding.StaticIp.Trim())
                                : null,
                            VlanId = networkBinding.VlanId,
                            InitiatorIP = string.Equals(networkBinding.Network.Type, NetworkType.Isolated.GetDescription())
                                ? !string.IsNullOrEmpty(networkBinding.InitiatorIP)
                                    ? System.Net.IPAddress.Parse(networkBinding.InitiatorIP.Trim())
                                    : null
                                : null
                        }).ToList();

                customPorts.AddRange(newCustomPorts);


                config.CustomPorts = config.CustomPorts
                    ?.Where(customport => customport.HypervisorId != host.Name)
                    .ToArray();
            }

            var networks = _networks.Select(network => new NetworkConfiguration
            {
                Name = network.Name,
                NetworkType = network.Type.GetValueByDescription<NetworkType>(),
                Network = string.IsNullOrEmpty(network.IpRange)
                    ? null
                    : System.Net.IPAddress.Parse(network.IpRange.Split('/')[0].Trim()),
                Cidr = string.IsNullOrEmpty(network.IpRange)
                    ? (byte)0
                    : byte.Parse(network.IpRange.Split('/')[1].Trim()),
                DnsServers = string.IsNullOrEmpty(network.DnsServers)
                    ? null
                    : network.DnsServers.Split(',').Select(item => System.Net.IPAddress.Parse(item.Trim())).ToArray(),
                DefaultGateway = string.IsNullOrEmpty(network.DefaultGateway)
                    ? null
                    : System.Net.IPAddress.Parse(network.DefaultGateway.Trim())
            }).ToArray();

            foreach (var host in _hosts)
            {
                foreach (var item in host.PhysicalAdapters)
                {
                    // First throws InvalidOperationException if config has no adapter with this
                    // host name and InventoryId.
                    var physicalAdapter = config.PhysicalAdapters.First(pa =>
                        pa.HypervisorId == host.Name &&
                        pa.InventoryId.Equals(item.InventoryId, StringComparison.OrdinalIgnoreCase));

                    // Adapters are matched to bridges by Name here. The adapter is linked to the
                    // first bridge that selects it, and IsBound records whether any bridge does.
                    var bridgesWithAdapter = host.AdapterSwitches.Where(x =>
                        x.SelectedAdapters.Select(adapter => adapter.Name).Contains(physicalAdapter.Name));

                    physicalAdapter.NetworkBridgeId = bridgesWithAdapter.FirstOrDefault()?.Id;
                    physicalAdapter.IsBound = bridgesWithAdapter.Any();
                }
            }

            // The entries left over for other hosts are kept, and the rebuilt entries are
            // appended. Networks, by contrast, are replaced outright.
            config.NetworkBridges = config.NetworkBridges.Concat(bridges).ToArray();
            config.Networks = networks;
            config.NetworkBindings = config.NetworkBindings != null
                ? config.NetworkBindings.Concat(networkBindings).ToArray()
                : networkBindings.ToArray();
            config.CustomPorts = config.CustomPorts != null
                ? config.CustomPorts.Concat(customPorts).ToArray()
                : customPorts.ToArray();
        }

        /// <summary>
        /// Backing fields are assigned directly, so no change notification is raised and the Hosts
        /// setter never pushes hosts into networks. The loop at the end does that pushing.
        /// </summary>
        protected override void SetValues()
        {
            var hosts = Cluster.GetInstance().Configuration.Hypervisors.Select(
                hypervisor => new HostNetworkViewModel
                {
                    Name = hypervisor.Id,
                    IsReadOnly = false,
                }
            ).ToList();

            // Hosts are ordered by Name using the default string comparer.
            _hosts = hosts.OrderBy(h => h.Name).ToArray();

            // Every load gives each network a fresh GUID Id. Bindings and custom ports are tied
            // back to networks by Name, not by this Id.
            _networks = Cluster.GetInstance().Configuration.Networks
                .Select(network =>
                {
                    var networkViewModel = new NetworkViewModel
                    {
                        Name = network.Name,
                        Type = network.NetworkType.GetDescription()
                    };
                    // The "address / cidr" text matches what SaveConfiguration splits on '/'.
                    networkViewModel.IpRange = network.Network != null
                        ? $"{network.Network} / {network.Cidr}"
                        : string.Empty;
                    networkViewModel.DnsServers = network.DnsServers == null ? string.Empty :
                        string.Join(", ", network.DnsServers.Select(dns => dns.ToString()));
                    networkViewModel.DefaultGateway = network.DefaultGateway?.ToString() ?? string.Empty;
                    networkViewModel.Id = Guid.NewGuid().ToString().ToUpper();
                    networkViewModel.ErrorChanged += SaveConfigSectionCommand.RaiseCanExecuteChanged;
                    return networkViewModel;
                })
                .ToArray();

            foreach (var host in _hosts)
            {
                var hostAdapters = Cluster.GetInstance().Configuration.PhysicalAdapters.Where(adapter =>
                        string.Equals(adapter.HypervisorId, host.Name, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(adapter => adapter.Name).ToArray();

                var physicalAdapters = hostAdapters.Select(
                        adapter => new PhysicalAdapterViewModel
                        {
                            Name = adapter.Name,
                            InventoryId = adapter.InventoryId
                        }
                    )
                    .ToArray();
                host.PhysicalAdapters = physicalAdapters;

                var bridges = Cluster.GetInstance().Configuration.NetworkBridges.Where(bridge =>
                        string.Equals(bridge.HypervisorId, host.Name, StringComparison.OrdinalIgnoreCase))
                    .Select(bridge =>
                    {
                        // The configuration adapters whose NetworkBridgeId matches this bridge.
                        var adapters = hostAdapters.Where(adapter =>
                            bridge.Id.Equals(adapter.NetworkBridgeId, StringComparison.OrdinalIgnoreCase));

                        // These are mapped by name onto the instances in host.PhysicalAdapters, so
                        // a bridge's SelectedAdapters shares objects with the host.
                        var newAdapters = physicalAdapters
                            .Where(x =>
                                Enumerable.Contains(adapters.Select(ad => ad.Name), x.Name)).ToArray();

                        var lBridge = new LinuxBridgeViewModel()
                        {
                            Id = bridge.Id,
                            InventoryId = bridge.InventoryId,
                            Name = bridge.Name,
                            IsReadOnly = bridge.IsReadOnly,
                            SelectedAdapters =
                                new System.Collections.ObjectModel.ObservableCollection<PhysicalAdapterViewModel>(
                                    newAdapters)
                        };
                        // Read-only bridges are not hooked to ErrorChanged, so their errors do not
                        // re-trigger the save command.
                        if (!lBridge.IsReadOnly)
                        {
                            lBridge.ErrorChanged += SaveConfigSectionCommand.RaiseCanExecuteChanged;
                        }
                        return lBridge;
                    })
                    .ToList();

                // Bridges are sorted by name, ignoring case, and the same list is refilled,
                // because the binding lookup below searches that list.
                var sortedBridges = bridges.OrderBy(b => b.Name, StringComparer.OrdinalIgnoreCase).ToList();

                bridges.Clear();

                bridges.AddRange(sortedBridges);

                host.AdapterSwitches = bridges.ToArray();

                host.BindingSwitches = bridges.ToArray();

                var networkBindings = _networks.Select(network =>
                {
                    // Only the first configuration binding for this host and network name is used.
                    // It becomes null when there is no such binding or when its NetworkBridgeId
                    // matches no bridge.
                    var networkBridge = Cluster.GetInstance().Configuration.NetworkBindings.Where(
                        binding => string.Equals(binding.HypervisorId, host.Name,
                                       StringComparison.OrdinalIgnoreCase) &&
                                   binding.NetworkName.Equals(network.Name, StringComparison.OrdinalIgnoreCase))
                        .Select(
                            binding => bridges.FirstOrDefault(bridge =>
                                bridge.Id.Equals(binding.NetworkBridgeId, StringComparison.OrdinalIgnoreCase))
                        ).FirstOrDefault();

                    var port = Cluster.GetInstance().Configuration.CustomPorts?.FirstOrDefault(customPort =>
                        string.Equals(customPort.HypervisorId, host.Name,
                            StringComparison.OrdinalIgnoreCase) &&
                        customPort.NetworkName.Equals(network.Name, StringComparison.OrdinalIgnoreCase));

                    // Without a matching custom port, a binding is not in expert mode, and its
                    // static IP, VLAN and initiator values stay at null or 0.
                    var useExpertMode = port?.UseExpertMode ?? false;

                    var newBinding = new NetworkBindingViewModel
                    {
                        Network = network,
                        LinuxBridge = networkBridge,
                        UseExpertMode = useExpertMode,
                        StaticIp = useExpertMode
                            ? port?.IpAddress?.ToString()
                            : null,
                        VlanId = useExpertMode
                            ? port?.VlanId ?? 0
                            : 0,
                        InitiatorIP = useExpertMode
                            ? port?.InitiatorIP?.ToString()
                            : null
                    };

                    return newBinding;
                }).ToArray();

                host.NetworkBindings = networkBindings;
            }

            // The first host by name becomes selected; with no hosts, _selectedHost keeps its
            // previous value.
            if (_hosts.Length > 0)
            {
                _selectedHost = _hosts.First();
            }

            foreach (var vm in Networks)
            {
                vm.Hosts = _hosts;
                vm.SelectedHost = _selectedHost;
            }
        }

        protected override void SetParameters()
        {
            // Builds one summary parameter per configured network. It shows the type description,
            // and shows the address and Netmask only when Network is set.
            Parameters = Cluster.GetInstance().Configuration.Networks
                .Select(network => new ConfigParameter(
                    string.Format(Properties.Resources.NetworkConfigParamDisplayName, network.NetworkType.GetDescription()),
                    network.Network != null
                        ? string.Format(Properties.Resources.NetworkConfigParamValue, network.Network, network.Netmask)
                        : Properties.Resources.ConfigParamNotSet)
                ).ToArray();
        }

        protected override IEnumerable<ValidationResult> ValidateSection(IProxmoxGuestOsConfiguration config)
        {
            var tags = new[]
            {
                "NetworkSettingsTag"
            };
            // Of all the configuration's validation results, only those named "NetworkSettingsTag"
            // belong to this section.
            return config.Validate().Where(r => tags.Contains(r.Name));
        }
        #endregion
    }
}
