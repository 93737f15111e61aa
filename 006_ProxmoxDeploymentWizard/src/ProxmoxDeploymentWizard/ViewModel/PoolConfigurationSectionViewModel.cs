/*
 * Holds the pool configuration page state for each Proxmox host: which host is shown, its storage
 * allocation unit (SAU) size, its tier count, and which disks are included at which tier.
 * SetValues must run before the host properties are read. It builds the host list from the
 * hypervisors, seeds each host from saved PoolSettings or from that host's available disks, writes
 * PoolSettings back and fills the per-host dictionary. Changes to the host, SAU or tier, or to a
 * disk's selection or tier, all funnel into UpdateHostSettings, which snapshots the selected
 * host's current values into that dictionary. SaveConfiguration turns the dictionary into
 * PoolSettings, and SetParameters summarizes the saved pools.
 */
#region Imports

using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common;
using EvveVex.SmartDeployment.Engine.Common.Validation;
using EvveVex.SmartDeployment.Templates.ProxmoxGuestOS;
using ProxmoxDeploymentWizard.Model;
using ProxmoxDeploymentWizard.ViewModel.Template;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Schema;
using win = System.Windows.Controls;

#endregion Imports

namespace ProxmoxDeploymentWizard.ViewModel
{
    public class PoolConfigurationSectionViewModel : ConfigurationSectionViewModel
    {
        /// <summary>
        /// Serves as the default pool tier count and also as the default MaxTier and Tier of a
        /// newly listed disk.
        /// </summary>
        public const int defaultMaxTier = 1;
        /// <summary>
        /// Default SAU; it is one of the values in _sauOptions, so the SelectedSau getter accepts
        /// it.
        /// </summary>
        public const string defaultSauSize = "128";
        private HostStorageSettings[] _hosts;
        private string _selectedHost;
        private string _selectedSau;
        private int _selectedTier;
        private List<StorageDeviceItem> _selectedStorageDevices;
        /// <summary>
        /// Out target of the host lookup in SelectedHost; it keeps pointing at the stored entry
        /// even after the tier and SAU setters replace that entry in _hostSettings.
        /// </summary>
        private HostStorageSettings settings;
        private bool _isSelectAllChecked;
        /// <summary>
        /// Last checked state per disk Id, used when the disk list is rebuilt from _hosts, because
        /// those rebuilt items are new objects on each read.
        /// </summary>
        private readonly Dictionary<string, bool> _selectedStorageDevicesState = new Dictionary<string, bool>();
        /// <summary>
        /// Last tier chosen per disk Id; HandleStorageDevice reapplies it when a disk's current
        /// tier is within range.
        /// </summary>
        private readonly Dictionary<string, int> _storageTiers = new Dictionary<string, int>();

        /// <summary>
        /// Per-host working copy keyed by host name; once a host has an entry, StorageDevices
        /// returns that entry's items instead of rebuilding them.
        /// </summary>
        private Dictionary<string, HostStorageSettings> _hostSettings = new Dictionary<string, HostStorageSettings>();

        /// <summary>
        /// Rebuilt and sorted by name on each read; _hosts is null until SetValues runs, so reading
        /// this earlier throws.
        /// </summary>
        public string[] Hosts =>
            _hosts.OrderBy(host => host.HostName)
                  .Select(host => host.HostName)
                  .ToArray();

        public string SelectedHost
        {
            get
            {
                // Set default Host if none is selected
                if ((_selectedHost == null || !Hosts.Contains(_selectedHost)) && Hosts.Length > 0)
                {
                    // Going through the setter loads the host's stored or default settings, so a
                    // missing or unknown selection falls back to the first host by name.
                    SelectedHost = Hosts.FirstOrDefault();
                }
                if (Hosts.Length < 1)
                {
                    SelectedHost = null;
                }
                return _selectedHost;
            }
            set
            {
                if (_selectedHost != value)
                {
                    _selectedHost = value;

                    // Update settings for the newly selected host.
                    if (_hostSettings.TryGetValue(_selectedHost, out settings))
                    {
                        // settings was captured before these assignments because the tier and SAU
                        // setters each rewrite this host's entry through UpdateHostSettings; the
                        // captured object still holds the stored values.
                        SelectedTier = settings.MaxTier;
                        SelectedSau = settings.SauSize;
                        _selectedStorageDevices = settings.StorageDevices;
                    }
                    else
                    {
                        // A host without an entry starts at tier 1 with SAU "128".
                        SelectedTier = defaultMaxTier;
                        SelectedSau = defaultSauSize;
                        _selectedStorageDevices = new List<StorageDeviceItem>();
                    }

                    // Force the StorageDevices property to update
                    RaisePropertyChanged(nameof(StorageDevices));
                    // The checkbox is realigned through its backing field, so the
                    // IsSelectAllChecked setter does not overwrite every disk of the new host. All
                    // on an empty list is true, so a host with no disks shows the box checked.
                    if (IsSelectAllChecked)
                    {
                        if (!(StorageDevices.All(d => d.IsSelected)))
                        {
                            _isSelectAllChecked = false;
                            RaisePropertyChanged(nameof(IsSelectAllChecked));
                        }
                    }
                    else
                    {
                        if (StorageDevices.All(d => d.IsSelected))
                        {
                            _isSelectAllChecked = true;
                            RaisePropertyChanged(nameof(IsSelectAllChecked));
                        }
                    }
                    RaisePropertyChanged(nameof(SelectedHost));

                    // Records the new host's entry and notifies the view of the device list again.
                    UpdateHostSettings(true);
                }
            }
        }

        public string SelectedSau
        {
            get
            {
                // Set default SAU if none is selected
                if ((_selectedSau == null || !StorageAlocationUnit.Contains(_selectedSau)) && StorageAlocationUnit.Length > 0)
                {
                    // A null value or one outside _sauOptions, for example "100", is replaced by
                    // "128" through the setter, which also updates the host entry.
                    SelectedSau = defaultSauSize;
                }
                return _selectedSau;
            }
            set
            {
                if (_selectedSau != value)
                {
                    _selectedSau = value;

                    RaisePropertyChanged(nameof(SelectedSau));
                    UpdateHostSettings(true);
                }
            }
        }

        public int SelectedTier
        {
            get
            {
                // Only 0 and values above MaxTiers are reset: 0 or 16 becomes 1, while 1 through
                // 15 are kept.
                if (_selectedTier == 0 || _selectedTier > MaxTiers)
                {
                    SelectedTier = 1;  // Ensure it stays within the range
                }
                return _selectedTier;
            }

            set
            {
                if (_selectedTier != value)
                {
                    _selectedTier = value;
                    // Re-raising StorageDevices makes the view re-read the list, and
                    // HandleStorageDevice then sets each disk's MaxTier to this value.
                    RaisePropertyChanged(nameof(StorageDevices));
                    RaisePropertyChanged(nameof(SelectedTier));
                    UpdateHostSettings(true);
                }
            }
        }

        public string[] StorageAlocationUnit => _sauOptions;

        public int MaxTiers => _maxTiers;

        public List<StorageDeviceItem> StorageDevices
        {
            get
            {
                // A host with an entry returns the stored item instances, so checkbox and tier
                // changes on them persist directly.
                if (_hostSettings != null && _hostSettings.ContainsKey(_selectedHost))
                {
                    var devices = _hostSettings[_selectedHost].StorageDevices;
                    HandleStorageDevice(devices);
                    return devices;
                }

                // Fallback for a host without an entry: one fresh item per disk of that host. The
                // null check matters because SetValues selects hosts before every host's disk list
                // is filled.
                var deviceList = _hosts
                .Where(host => _selectedHost == host.HostName && host.StorageDevices != null)
                .SelectMany(host => host.StorageDevices)
                .Select(disk =>
                {
                    var diskId = disk.Id;
                    // A disk with no recorded state starts checked.
                    var isSelected = true;
                    if (_selectedStorageDevicesState.ContainsKey(diskId))
                    {
                        isSelected = _selectedStorageDevicesState[diskId];
                    }
                    return new StorageDeviceItem
                    {
                        DisplayName = disk.DisplayName,
                        Id = disk.Id,
                        ActualCapacity = disk.ActualCapacity,
                        Capacity = disk.Capacity,
                        MaxTier = defaultMaxTier,
                        Tier = SelectedTier,
                        IsSelected = isSelected
                    };
                })
                .ToList();
                HandleStorageDevice(deviceList);
                return deviceList;
            }
            set
            {
                // Assigning the same list instance does nothing.
                if (!ReferenceEquals(_selectedStorageDevices, value))
                {
                    _selectedStorageDevices = value;
                    RaisePropertyChanged(nameof(StorageDevices));

                    // Run this function update anyway
                    UpdateHostSettings(true);
                }
            }
        }

        public bool IsSelectAllChecked
        {
            get
            {
                return _isSelectAllChecked;
            }
            set
            {
                if (_isSelectAllChecked != value)
                {
                    // Pushes the value into every listed disk; each disk then reports back through
                    // DeviceItem_SelectionChanged, which records its state by Id.
                    _isSelectAllChecked = value;
                    UpdateAllStorageDevicesSelection(value);
                    RaisePropertyChanged(nameof(IsSelectAllChecked));
                    RaisePropertyChanged(nameof(StorageDevices));
                    RaisePropertyChanged(nameof(IsSelectAllChecked));
                }
            }
        }

        public event EventHandler SelectionChanged;

        public event EventHandler TierChanged;

        public event DeviceChangedHandler DeviceChanged;

        public PoolConfigurationSectionViewModel()
        : base(WizardPage.PoolConfigurationWindow, Properties.Resources.PoolConfigDisplayName)
        {
            InitializeBase();
        }

        protected override void SaveConfiguration(IProxmoxGuestOsConfiguration config)
        {
            // Pool entries come only from _hostSettings, one per key. Every save gives each disk a
            // freshly generated serial id, since StorageDeviceItem carries none to reuse.
            config.PoolSettings = _hostSettings.Select(kvp =>
                new PoolConfiguration
                {
                    HostName = kvp.Value.HostName,
                    SauSize = kvp.Value.SauSize,
                    MaxTier = kvp.Value.MaxTier,
                    StorageDevices = kvp.Value.StorageDevices.Select(device =>
                        new PoolStorageDeviceItem
                        {
                            Name = device.DisplayName,
                            Id = device.Id,
                            ActualCapacity = device.ActualCapacity,
                            Capacity = device.Capacity,
                            Tier = device.Tier,
                            MaxTier = device.MaxTier,
                            IsSelected = device.IsSelected,
                            SerialId = ProxmoxScsiSerialId.GenerateRandomId(20)
                        }).ToList()
                }).ToArray();
        }

        protected override void SetParameters()
        {
            // Builds one summary line per saved pool whose host matches a hypervisor Name; if
            // PoolSettings is null, the null-conditional chain leaves Parameters null.
            Parameters = Cluster.GetInstance().Configuration
               .PoolSettings
               ?.Where(pool => Cluster.GetInstance().Configuration.Hypervisors
                   .Any(h => h.Name == pool.HostName))
               .Select(pool =>
               {
                   var selectedDevices = pool.StorageDevices.Where(d => d.IsSelected).ToList();
                   // Sums ActualCapacity of checked disks only and rounds half away from zero:
                   // 100.125 + 50 gives 150.125, shown as 150.13.
                   var totalCapacity = Math.Round(selectedDevices.Sum(d => d.ActualCapacity), 2, MidpointRounding.AwayFromZero);

                   var formattedValue = $"{pool.HostName}, Total disks selected: {selectedDevices.Count}, Total capacity: {totalCapacity} GB";

                   return new ConfigParameter("Proxmox Node", formattedValue);
               })
               .ToArray();
        }

        protected override void SetValues()
        {
            var config = Cluster.GetInstance().Configuration;

            // Hosts are keyed by hypervisor Id, and that key is matched below against pool
            // HostName and disk HypervisorId.
            _hosts = config.Hypervisors.Select(hypervisor => new HostStorageSettings
            {
                HostName = hypervisor.Id
            }).ToArray();

            foreach (var host in _hosts)
            {
                // Saved pools are matched to hosts ignoring case.
                var existingPool = config.PoolSettings?
                .FirstOrDefault(p =>
                    string.Equals(p.HostName, host.HostName, StringComparison.OrdinalIgnoreCase));

                if (existingPool != null)
                {
                    // Restore data from the existing pool configuration
                    SelectedHost = existingPool.HostName;
                    // These setters write entries into _hostSettings, but that dictionary is
                    // replaced at the end of this method, so only the final host selection lasts.
                    SelectedTier = existingPool.MaxTier;

                    var devices = existingPool.StorageDevices.Select(device => new StorageDeviceItem
                    {
                        DisplayName = device.Name,
                        Id = device.Id,
                        ActualCapacity = device.ActualCapacity,
                        Capacity = device.Capacity,
                        MaxTier = device.MaxTier,
                        Tier = device.Tier,
                        IsSelected = device.IsSelected
                    }).ToList();

                    host.StorageDevices = devices;
                    host.SauSize = existingPool.SauSize;
                    host.MaxTier = existingPool.MaxTier;
                }
                else
                {
                    // get only the disk of hypervisor itself
                    var deviceList = (from disk in config.AvailableDisks
                                      where string.Equals(disk.HypervisorId, host.HostName, StringComparison.OrdinalIgnoreCase)
                                      select disk).Select(disk =>
                                            {
                                                // Size is in bytes and is converted to GiB:
                                                // 536870912000 / 1073741824 = 500, giving Capacity
                                                // "500 GB". ToString uses the current culture's
                                                // decimal separator.
                                                var actualCapacity = disk.Size / (1024.0 * 1024 * 1024);
                                                var capacity = Math.Round(actualCapacity, 2, MidpointRounding.AwayFromZero).ToString() + " GB";

                                                return new StorageDeviceItem
                                                {
                                                    DisplayName = disk.Name,
                                                    Id = disk.Id_Link,
                                                    ActualCapacity = actualCapacity,
                                                    Capacity = capacity,
                                                    MaxTier = defaultMaxTier,
                                                    Tier = defaultMaxTier,
                                                    IsSelected = true
                                                };
                                            }).ToList();

                    host.StorageDevices = deviceList;
                    host.SauSize = defaultSauSize;
                    host.MaxTier = 1;
                }
            }

            // Default to the first host
            SelectedHost = _hosts.First().HostName;

            // The First call above throws when there are no hypervisors, so at least one is
            // required. PoolSettings is rewritten for every host, with new serial ids, before the
            // dictionary is built from it.
            config.PoolSettings = _hosts.Select(host =>
            new PoolConfiguration
            {
                HostName = host.HostName,
                SauSize = host.SauSize,
                MaxTier = host.MaxTier,
                StorageDevices = host.StorageDevices.Select(device =>
                    new PoolStorageDeviceItem
                    {
                        Name = device.DisplayName,
                        Id = device.Id,
                        ActualCapacity = device.ActualCapacity,
                        Capacity = device.Capacity,
                        Tier = device.Tier,
                        MaxTier = device.MaxTier,
                        IsSelected = device.IsSelected,
                        SerialId = ProxmoxScsiSerialId.GenerateRandomId(20)
                    })
                    .ToList()
            })
            .ToArray();

            // Replaces any entries written by the setters during this method; ToDictionary throws
            // if two pools share a host name.
            _hostSettings = config.PoolSettings
                .Where(pool => _hosts.Any(h => h.HostName == pool.HostName))
                .ToDictionary(pool => pool.HostName, pool => new HostStorageSettings
                {
                    HostName = pool.HostName,
                    SauSize = pool.SauSize,
                    MaxTier = pool.MaxTier,
                    StorageDevices = pool.StorageDevices.Select(device => new StorageDeviceItem
                    {
                        DisplayName = device.Name,
                        Id = device.Id,
                        ActualCapacity = device.ActualCapacity,
                        Capacity = device.Capacity,
                        Tier = device.Tier,
                        MaxTier = device.MaxTier,
                        IsSelected = device.IsSelected
                    }).ToList()
                });
        }

        protected override IEnumerable<ValidationResult> ValidateSection(IProxmoxGuestOsConfiguration config)
        {
            // Runs validation on the whole configuration and keeps only the results named by this
            // page's tag.
            var tags = new[] { "PoolSettingsTag" };
            var validationResults = config.Validate().Where(r => tags.Contains(r.Name));
            return validationResults;
        }

        protected void OnSelectionChanged(EventArgs e)
        {
            // Ignores e and always passes EventArgs.Empty.
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void DeviceItem_SelectionChanged(object sender, EventArgs e)
        {
            StorageDeviceItem storageDeviceItem = (StorageDeviceItem)sender;
            // State is recorded before UpdateHostSettings because, for a host without an entry,
            // that call rebuilds the items from this dictionary.
            _selectedStorageDevicesState[storageDeviceItem.Id] = storageDeviceItem.IsSelected;
            UpdateHostSettings(false);

            // If the box was checked, deselecting a disk clears it. If every disk is now checked,
            // the changed disk must be checked, so the box becomes checked.
            if (IsSelectAllChecked || StorageDevices.All(d => d.IsSelected))
            {
                // Update the IsSelectAllChecked property to match the checkbox state of the changed item
                _isSelectAllChecked = storageDeviceItem.IsSelected;
                RaisePropertyChanged(nameof(IsSelectAllChecked));
            }
        }

        private void DeviceItem_TierChanged(object sender, EventArgs e)
        {
            StorageDeviceItem storageDeviceItem = (StorageDeviceItem)sender;
            // Stored by Id so the tier survives rebuilt item lists; DeviceChanged is forwarded
            // with the disk as sender.
            _storageTiers[storageDeviceItem.Id] = storageDeviceItem.Tier;
            UpdateHostSettings(false);
            DeviceChanged?.Invoke(storageDeviceItem, EventArgs.Empty);
        }

        private void HandleStorageDevice(List<StorageDeviceItem> deviceItems)
        {
            foreach (var deviceItem in deviceItems)
            {
                // Handlers are detached first, so repeated reads of StorageDevices never subscribe
                // twice and the Tier writes below do not re-enter DeviceItem_TierChanged.
                UnregisterEventHandlers(deviceItem);

                // Tier 0 becomes 1, a tier above the item's current MaxTier is clamped, and
                // otherwise a tier recorded in _storageTiers is restored. The clamp uses MaxTier
                // before it is overwritten below, so after SelectedTier drops from 5 to 3, a disk
                // at tier 5 is clamped to 3 only on the next read.
                if (deviceItem.Tier == 0)
                {
                    deviceItem.Tier = 1;
                }
                else if (deviceItem.Tier > deviceItem.MaxTier)
                {
                    deviceItem.Tier = deviceItem.MaxTier;
                }
                else
                {
                    if (_storageTiers.TryGetValue(deviceItem.Id, out var tier))
                    {
                        deviceItem.Tier = tier;
                    }
                }
                if (SelectedTier > 0)
                {
                    // Each disk's MaxTier follows the pool tier count, so per-disk tier choices
                    // run from 1 to SelectedTier.
                    deviceItem.MaxTier = SelectedTier;
                }
                RegisterEventHandlers(deviceItem);
            }
        }

        private void RegisterEventHandlers(StorageDeviceItem deviceItem)
        {
            deviceItem.SelectionChanged += DeviceItem_SelectionChanged;
            deviceItem.TierChanged += DeviceItem_TierChanged;
        }

        private void UnregisterEventHandlers(StorageDeviceItem deviceItem)
        {
            deviceItem.SelectionChanged -= DeviceItem_SelectionChanged;
            deviceItem.TierChanged -= DeviceItem_TierChanged;
        }

        private void UpdateAllStorageDevicesSelection(bool isSelected)
        {
            // For a host without an entry these are fresh items, and the change persists through
            // the per-Id state each item reports.
            foreach (var device in StorageDevices)
            {
                device.IsSelected = isSelected;
            }
            UpdateHostSettings();
        }

        private void UpdateHostSettings(bool triggerPropertyChanged = true)
        {
            // With no host selected nothing is stored, but the notification below still runs.
            if (!string.IsNullOrEmpty(_selectedHost))
            {
                // Each call replaces the entry with a new object whose list is a new List holding
                // the same item instances; SelectedSau and SelectedTier are read through their
                // normalizing getters.
                _hostSettings[_selectedHost] = new HostStorageSettings
                {
                    HostName = _selectedHost,
                    SauSize = SelectedSau,
                    MaxTier = SelectedTier,
                    StorageDevices = StorageDevices.ToList()
                };
            }

            if (triggerPropertyChanged)
            {
                RaisePropertyChanged(nameof(StorageDevices));
                RaisePropertyChanged(nameof(UpdateHostSettings));
            }
        }

        /// <summary>
        /// Allowed SAU values; SelectedSau falls back to the default when its value is not one of
        /// these.
        /// </summary>
        private static readonly string[] _sauOptions = { "4", "16", "32", "64", "128", "256", "512", "1024" };
        /// <summary>
        /// Upper bound for SelectedTier.
        /// </summary>
        private static readonly int _maxTiers = 15;
    }

    /// <summary>
    /// Plain per-host record, used both for the host list and for the entries of the working
    /// dictionary.
    /// </summary>
    public class HostStorageSettings
    {
        public string HostName { get; set; }
        public string SauSize { get; set; }
        public int MaxTier { get; set; }
        public List<StorageDeviceItem> StorageDevices { get; set; }
    }

    public class StorageDeviceItem
    {
        private int _tier;

        public string DisplayName
        {
            get; set;
        }

        public string Id
        {
            get; set;
        }

        public string Capacity
        {
            get;
            set;
        }

        public double ActualCapacity
        {
            get; set;
        }

        /// <summary>
        /// Disks start checked.
        /// </summary>
        private bool _isSelected = true;

        public int MaxTier
        {
            get; set;
        }

        public int Tier
        {
            get
            {
                return _tier;
            }
            // Raises all three events on every assignment, even with an unchanged value, unlike
            // IsSelected.
            set
            {
                _tier = value;
                OnPropertyChanged(nameof(Tier));
                TierChanged?.Invoke(this, EventArgs.Empty);
                DeviceChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Only a real change raises SelectionChanged.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnSelectionChanged(EventArgs.Empty);
                }
            }
        }

        public event EventHandler SelectionChanged;

        public event EventHandler TierChanged;

        /// <summary>
        /// Plain EventHandler that carries PropertyChangedEventArgs with the property name.
        /// </summary>
        public event EventHandler PropertyChanged;

        public event DeviceChangedHandler DeviceChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Pairs a host configuration with an editable VM name that starts as the host's ComputerName.
    /// </summary>
    public class HostStorageServerName
    {
        public HostStorageServerName(ProxmoxHostConfiguration host)
        {
            Parent = host;
            CustomVmName = host.ComputerName;
        }

        public ProxmoxHostConfiguration Parent
        {
            get;
        }

        public string CustomVmName
        {
            get; set;
        }
    }
}
