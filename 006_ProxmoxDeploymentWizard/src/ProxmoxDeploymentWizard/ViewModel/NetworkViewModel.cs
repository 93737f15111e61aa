/*
 * View model for one network's settings. Type, IP range, DNS servers and default gateway are
 * stored on the instance. The expert-mode flag, static IP, VLAN id and initiator IP are read from
 * and written to the entry in the selected host's NetworkBindings whose Network.Id matches this
 * Id, case-insensitively. Setting SelectedHost re-announces those per-host values so bound views
 * refresh. Setters raise property and error notifications, and the string indexer turns the stored
 * values into validation messages using IsIpV4Address.
 */
namespace ProxmoxDeploymentWizard.ViewModel
{
    using EvveVex.Integrations.Common.Core;
    using EvveVex.SmartDeployment.Clients.Common.WpfHelper;
    using EvveVex.SmartDeployment.Templates;
    using ProxmoxGuestOS = EvveVex.SmartDeployment.Templates.ProxmoxGuestOS;
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Net;

    /// <summary>
    /// Represents the ViewModel for a network configuration.
    /// </summary>
    /// <seealso cref="BindableBaseDataValidation" />
    public class NetworkViewModel : BindableBaseDataValidation
    {
        /// <summary>
        /// Starts non-null, so the per-host getters reach this host's NetworkBindings from
        /// construction on.
        /// </summary>
        private HostNetworkViewModel _selectedHost = new HostNetworkViewModel();
        /// <summary>
        /// Holds the description text of a network type, which IsManagement and IsTarget convert
        /// back to the enum.
        /// </summary>
        private string _type;
        private string _ipRange;
        /// <summary>
        /// Raw comma-separated text as entered; only the indexer splits it.
        /// </summary>
        private string _dnsServers;
        private string _defaultGateway;
        /// <summary>
        /// A public field rather than a property, so assigning it raises no change notification.
        /// </summary>
        public HostNetworkViewModel[] Hosts;
      

        /// <summary>
        /// Key matched case-insensitively against each binding's Network.Id by every per-host
        /// property.
        /// </summary>
        public string Id
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is management network.
        /// </summary>
        public bool IsManagement
        {
            get
            {
                // The result changes only through Type, whose setter raises this property.
                return _type.GetValueByDescription<ProxmoxGuestOS.NetworkType>() == ProxmoxGuestOS.NetworkType.Management;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is target network.
        /// </summary>
        public bool IsTarget
        {
            get
            {
                return _type.GetValueByDescription<ProxmoxGuestOS.NetworkType>() == ProxmoxGuestOS.NetworkType.Target;
            }
        }

        public HostNetworkViewModel SelectedHost
        {
            get => _selectedHost;
            // Only the derived per-host properties are announced, because they all resolve through
            // the new host; SelectedHost itself is not raised here.
            set
            {
                _selectedHost = value;
                this.RaisePropertyChanged(nameof(SpecifiedIp));
                this.RaisePropertyChanged(nameof(UseExpertMode));
                this.RaisePropertyChanged(nameof(VlanId));
                this.RaisePropertyChanged(nameof(InitiatorIP));
                this.RaiseErrorChanged();
            }
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                // The case-insensitive check means changing "Management" to "management" is
                // ignored, and the stored casing stays as it was.
                if (!string.Equals(_type, value, StringComparison.OrdinalIgnoreCase))
                {
                    _type = value;
                    this.RaisePropertyChanged(nameof(Type));
                    this.RaisePropertyChanged(nameof(IsManagement));
                    this.RaisePropertyChanged(nameof(IsTarget));
                    this.RaisePropertyChanged(nameof(UseExpertMode));
                    // Any type other than Management wipes gateway and DNS. The fields are written
                    // directly, and the RaiseErrorChanged below refreshes validation afterwards.
                    if (!string.Equals(value, ProxmoxGuestOS.NetworkType.Management.GetDescription(), StringComparison.OrdinalIgnoreCase))
                    {
                        _defaultGateway = string.Empty;
                        this.RaisePropertyChanged(nameof(DefaultGateway));
                        _dnsServers = string.Empty;
                        this.RaisePropertyChanged(nameof(DnsServers));
                    }

                    this.RaiseErrorChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the use ExpertMode.
        /// </summary>
        /// <value>
        /// The use ExpertMode.
        /// </value>
        public bool UseExpertMode
        {
            get
            {
                // Yields false when there is no host or no binding for this network.
                return this._selectedHost?.NetworkBindings.FirstOrDefault(networkBinding => networkBinding.Network.Id.Equals(this.Id, StringComparison.OrdinalIgnoreCase))?.UseExpertMode ?? false;
            }
            set
            {
                // First throws InvalidOperationException when the selected host has no binding
                // with this Id, so a matching binding must exist before any per-host setter runs.
                this._selectedHost.NetworkBindings.First(networkBinding => networkBinding.Network.Id.Equals(this.Id, StringComparison.OrdinalIgnoreCase)).UseExpertMode = value;
                this.RaisePropertyChanged(nameof(UseExpertMode));

                // Leaving expert mode resets static IP, VLAN and initiator IP through their
                // setters, so the binding itself is cleared, not just the display.
                if(!value)
                {
                    this.SpecifiedIp  = string.Empty;
                    this.VlanId = "0";
                    this.InitiatorIP = string.Empty;
                }

                this.RaisePropertyChanged(nameof(SpecifiedIp));
                this.RaisePropertyChanged(nameof(VlanId));
                this.RaisePropertyChanged(nameof(InitiatorIP));
            }
        }

        public string VlanId
        {
            get
            {
                // The binding stores an int; this returns null when no binding matches.
                return this._selectedHost?.NetworkBindings.FirstOrDefault(networkBinding => networkBinding.Network.Id.Equals(this.Id, StringComparison.OrdinalIgnoreCase))?.VlanId.ToString();
            }
            set
            {
                // Empty input becomes VLAN 0. "12" parses to 12, while "abc" makes int.Parse throw
                // FormatException and "99999999999" throws OverflowException.
                if (string.IsNullOrEmpty(value))
                    value = "0";

                var vlanId = int.Parse(value);
                this._selectedHost.NetworkBindings.First(networkBinding => networkBinding.Network.Id.Equals(this.Id, StringComparison.OrdinalIgnoreCase)).VlanId = vlanId;
                this.RaisePropertyChanged(nameof(VlanId));
                this.RaiseErrorChanged();
            }
        }
        public string InitiatorIP
        {
            get
            {
                // Unlike SpecifiedIp, a missing binding or value comes back as an empty string
                // rather than null.
                return this._selectedHost?.NetworkBindings.FirstOrDefault(networkBinding => networkBinding.Network.Id.Equals(this.Id, StringComparison.OrdinalIgnoreCase))?.InitiatorIP?.ToString()??string.Empty;
            }
            set
            {
                this._selectedHost.NetworkBindings.First(networkBinding => networkBinding.Network.Id.Equals(this.Id, StringComparison.OrdinalIgnoreCase)).InitiatorIP = value;
                this.RaisePropertyChanged(nameof(InitiatorIP));
                this.RaiseErrorChanged();
            }
        }

        public string IpRange
        {
            get
            {
                return _ipRange;
            }
            set
            {
                // Uses an ordinal, case-sensitive comparison, unlike Type.
                if (_ipRange != value)
                {
                    _ipRange = value;
                    this.RaisePropertyChanged(nameof(IpRange));
                    this.RaiseErrorChanged();
                }
            }
        }

        public string SpecifiedIp
        {
            get
            {
                // Returns null when the host, its bindings or a matching binding is absent.
                return this._selectedHost?.NetworkBindings?.FirstOrDefault(networkBinding => networkBinding.Network.Id.Equals(this.Id, StringComparison.OrdinalIgnoreCase))?.StaticIp;
            }
            set
            {
                this._selectedHost.NetworkBindings.First(networkBinding => networkBinding.Network.Id.Equals(this.Id, StringComparison.OrdinalIgnoreCase)).StaticIp = value;
                this.RaisePropertyChanged(nameof(SpecifiedIp));
                this.RaiseErrorChanged();
            }
        }
        public string DnsServers
        {
            get
            {
                return string.Join(", ", this._dnsServers);
            }
            set
            {
                // No equality check, so every assignment raises both notifications.
                _dnsServers = value;
                this.RaisePropertyChanged(nameof(DnsServers));
                this.RaiseErrorChanged();
            }
        }

        /// <summary>
        /// Gets or sets the default gateway.
        /// </summary>
        /// <value>
        /// The default gateway.
        /// </value>
        public string DefaultGateway
        {
            get
            {
                return _defaultGateway;
            }
            set
            {
                // Every assignment notifies, even when the value is unchanged.
                _defaultGateway = value;
                this.RaisePropertyChanged(nameof(DefaultGateway));
                this.RaiseErrorChanged();
            }
        }

        /// <summary>
        /// Gets the validation error message.
        /// </summary>
        /// <value>
        /// The validation error message.
        /// </value>
        public override string this[string propertyName]
        {
            get
            {
                // An empty gateway counts as valid; only non-empty text must be an IPv4 address.
                if (propertyName == nameof(DefaultGateway) && !string.IsNullOrEmpty(_defaultGateway))
                {
                    if (!IsIpV4Address(_defaultGateway))
                        return Properties.Resources.NetworkConfigGatewayFormat;
                }

                if (propertyName == nameof(DnsServers) && !string.IsNullOrEmpty(_dnsServers))
                {
                    if (_dnsServers.Split(',').Where(dnsServer => !IsIpV4Address(dnsServer)).Any())
                        return Properties.Resources.NetworkConfigDnsFormat;
                }

                if (propertyName == nameof(IpRange))
                {
                    if (string.IsNullOrEmpty(_ipRange))
                    {
                        return Properties.Resources.NetworkConfigIpRangeEmpty;
                    }
                    var ipRangeParts = _ipRange.Split('/').Select(p => p.Trim()).ToArray();
                    if (ipRangeParts.Length != 2 || !IsIpV4Address(ipRangeParts[0]) || !(byte.TryParse(ipRangeParts[1], NumberStyles.None, null, out var ipRangePrefix) && ipRangePrefix <= 32))
                    {
                        return Properties.Resources.NetworkConfigIpRangeFormat;
                    }
                }

                if (propertyName == nameof(SpecifiedIp))
                {
                    // Reads the binding directly instead of the property; empty means no static IP
                    // and is allowed.
                    var specifiedIp = _selectedHost?.NetworkBindings?.FirstOrDefault(networkBinding => networkBinding.Network.Id.Equals(this.Id, StringComparison.OrdinalIgnoreCase))?.StaticIp;
                    if (!string.IsNullOrEmpty(specifiedIp) && !IsIpV4Address(specifiedIp))
                    {
                        return Properties.Resources.NetworkConfigSpecifiedIpFormat;
                    }
                }

                // Any other property name, including VlanId and InitiatorIP, reports no error.
                return string.Empty;
            }
        }

        /// <summary>
        /// Determines whether the specified IPv4 address is valid.
        /// </summary>
        /// <param name="address">The IPv4 address.</param>
        /// <returns>
        /// <c>true</c> if the specified IPv4 address is valid; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsIpV4Address(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
                return false;

            address = address.Trim();
            // Requiring exactly three dots rejects the short forms IPAddress.TryParse would
            // accept, such as "10.1". It also rejects IPv6 text such as "::1".
            if (address.Count(c => c.Equals('.')) != 3)
                return false;

            return IPAddress.TryParse(address, out _);
        }
    }
}
