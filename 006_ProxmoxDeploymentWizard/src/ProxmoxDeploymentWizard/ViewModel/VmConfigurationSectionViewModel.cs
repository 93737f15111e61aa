/*
 * Edits a guest VM's settings on a wizard page and moves them between the shared cluster
 * configuration, the UI and the user settings. The fields are the shared state. SetValues fills
 * them from Cluster.GetInstance().Configuration and turns the stored MB and byte sizes into whole
 * GiB for editing. SaveConfiguration writes them back into a given configuration, multiplying the
 * sizes out again. ApplyChanges saves the sizes, pool flag, time zone id and language tag to user
 * settings, and SetParameters builds the read-only summary list. Property setters raise change
 * notifications, and the password setters also refresh the save command, whose enabled state
 * follows ValidateFields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using EvveVex.SmartDeployment.Engine.Common.Helpers;
using ProxmoxDeploymentWizard.Model;
using ProxmoxDeploymentWizard.ViewModel.Template;

namespace ProxmoxDeploymentWizard.ViewModel
{

    /// <summary>
    /// View model for configuring the deployment of guest VMs.
    /// </summary>
    public class VmConfigurationSectionViewModel : ConfigurationSectionViewModel
    {
        public List<LanguagePack> SupportedLanguagePacks { get; } = LanguagePack.SupportedPacks;

        private int _cpuCount;
        private int _ramSize;
        private ulong _diskSize;
        private TimeZoneInfo _timeZone;
        private LanguagePack _selectedLanguagePack;
        private SecureString _vmPassword;
        private SecureString _dcsAdminPassword;
        private readonly SecureString _generatedPassword;
        private readonly SecureString _generatedDcsAdminPassword;
        private HostStorageServerName[] _hosts;
        private bool _autoCreatePool;
        private string _vmPasswordText;
        private string _dcsAdminPasswordText;



        /// <summary>
        /// Initializes a new view model for configuring the guest VMs.
        /// </summary>
        public VmConfigurationSectionViewModel() : base(WizardPage.VmConfigurationWindow, Properties.Resources.VmConfigDisplayName)
        {
            // A copy of the configured administrator password is taken only when Scenario is 0 and
            // the app runs in human-interactive mode. Otherwise the field stays null. The DCS
            // admin password on the next line follows the same rule.
            _generatedPassword = Cluster.GetInstance().Scenario == 0 && App.IsHumanInteractiveMode ? Cluster.GetInstance().Configuration.AdministratorPassword.Copy() : null;
            _generatedDcsAdminPassword = Cluster.GetInstance().Scenario == 0 && App.IsHumanInteractiveMode ? Cluster.GetInstance().Configuration.DcsAdminPassword.Copy() : null;

            InitializeBase();
        }


        /// <summary>
        /// Get the configurable hypervisor hosts.
        /// </summary>
        public HostStorageServerName[] Hosts
        {
            get { return _hosts; }
        }

        /// <summary>
        /// Get or set the # of vCPU to assign to each VM.
        /// </summary>
        public int CpuCount
        {
            get => _cpuCount;
            set
            {
                _cpuCount = value;
                RaisePropertyChanged(nameof(CpuCount));
            }
        }

        /// <summary>
        /// Get or set the configured VM RAM size.
        /// </summary>
        public int RamSize
        {
            get => _ramSize;
            set
            {
                _ramSize = value;
                RaisePropertyChanged(nameof(RamSize));
            }
        }

        /// <summary>
        /// Gets or sets the configured VM disk size.
        /// </summary>
        public ulong DiskSize
        {
            get => _diskSize;
            set
            {
                _diskSize = value;
                RaisePropertyChanged(nameof(DiskSize));
            }
        }

        /// <summary>
        /// Gets or sets the time zone for the VM.
        /// </summary>
        public TimeZoneInfo TimeZone
        {
            get => _timeZone;
            set
            {
                // Equal time zones are skipped, so setting the same value again raises no
                // PropertyChanged.
                if (!Equals(_timeZone, value))
                {
                    _timeZone = value;
                    RaisePropertyChanged(nameof(TimeZone));
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected language pack for the VM.
        /// </summary>
        public string SelectedLanguage
        {
            get => _selectedLanguagePack?.Description;
            set
            {
                var description = value;
                // The description is matched exactly against the supported packs. An unknown or
                // null description leaves no pack selected, so the getter then returns null and
                // the saved tag becomes null.
                _selectedLanguagePack = SupportedLanguagePacks.FirstOrDefault(x => x.Description == description);
                RaisePropertyChanged(nameof(SelectedLanguage));
            }
        }

        /// <summary>
        /// Gets or sets the VM password value as text.
        /// </summary>
        public string VmPasswordText
        {
            get => _vmPasswordText;
            set
            {
                _vmPasswordText = value;
                RaisePropertyChanged(nameof(VmPasswordText));
            }
        }

        /// <summary>
        /// Gets or sets the DCS Admin password value as text.
        /// </summary>
        public string DcsAdminPasswordText
        {
            get => _dcsAdminPasswordText;
            set
            {
                _dcsAdminPasswordText = value;
                RaisePropertyChanged(nameof(DcsAdminPasswordText));
            }
        }

        /// <summary>
        /// Gets or sets the VM password value.
        /// </summary>
        public SecureString VmPassword
        {
            get => _vmPassword;
            set
            {
                _vmPassword = value;
                RaisePropertyChanged(nameof(VmPassword));
                // Changing a password can change whether the section may be saved, so the command
                // is told to re-query its can-execute state.
                SaveConfigSectionCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets the DCS Admin password value.
        /// </summary>
        public SecureString DcsAdminPassword
        {
            get => _dcsAdminPassword;
            set
            {
                _dcsAdminPassword = value;
                RaisePropertyChanged(nameof(DcsAdminPassword));
                SaveConfigSectionCommand.RaiseCanExecuteChanged();
            }
        }

        public bool AutoCreatePool
        {
            get => _autoCreatePool;
            set
            {
                if (_autoCreatePool != value)
                {
                    _autoCreatePool = value;
                    RaisePropertyChanged(nameof(AutoCreatePool));
                }
            }
        }

        /// <summary>
        /// Returns whether the fields in this section have been populated.
        /// </summary>
        protected override bool ValidateFields(object obj)
        {

            // Saving is allowed only when both passwords are non-null and have at least one
            // character. The other fields do not affect this check.
            return _vmPassword != null && _vmPassword.Length > 0 && _dcsAdminPassword != null && _dcsAdminPassword.Length > 0;
        }

        /// <summary>
        /// Returns the validation results of the specified configuration that belong to this section.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<EvveVex.SmartDeployment.Engine.Common.Validation.ValidationResult> ValidateSection
            (EvveVex.SmartDeployment.Templates.ProxmoxGuestOS.IProxmoxGuestOsConfiguration config)
        {
            // These nine names are properties of the XML template. Only validation results whose
            // Name matches one of them belong to this page.
            var tags = new[]
            {
                nameof(EvveVex.SmartDeployment.Templates.ProxmoxGuestOS.XmlTemplate.ProxmoxXmlConfigurationTemplate.CpuCount),
                nameof(EvveVex.SmartDeployment.Templates.ProxmoxGuestOS.XmlTemplate.ProxmoxXmlConfigurationTemplate.RamSizeMb),
                nameof(EvveVex.SmartDeployment.Templates.ProxmoxGuestOS.XmlTemplate.ProxmoxXmlConfigurationTemplate.DiskMaxSizeBytes),
                nameof(EvveVex.SmartDeployment.Templates.ProxmoxGuestOS.XmlTemplate.ProxmoxXmlConfigurationTemplate.TimeZoneId),
                nameof(EvveVex.SmartDeployment.Templates.ProxmoxGuestOS.XmlTemplate.ProxmoxXmlConfigurationTemplate.LanguagePackTag),
                nameof(EvveVex.SmartDeployment.Templates.ProxmoxGuestOS.XmlTemplate.ProxmoxXmlConfigurationTemplate.AdministratorPassword),
                nameof(EvveVex.SmartDeployment.Templates.ProxmoxGuestOS.XmlTemplate.ProxmoxXmlConfigurationTemplate.DcsAdminPassword),
                nameof(EvveVex.SmartDeployment.Templates.ProxmoxGuestOS.XmlTemplate.ProxmoxXmlConfigurationTemplate.AutoCreatePool),
                nameof(EvveVex.SmartDeployment.Templates.ProxmoxGuestOS.XmlTemplate.ProxmoxXmlConfigurationTemplate.ComputerName)
            };

            // The whole configuration is validated, then filtered, so errors from other sections
            // are not shown on this page.
            return config.Validate().Where(r => tags.Contains(r.Name));
        }


        protected override void ApplyChanges()
        {
            base.ApplyChanges();

            Properties.Settings.Default.CpuCount = _cpuCount;
            Properties.Settings.Default.RamSize = _ramSize;
            Properties.Settings.Default.DiskSize = _diskSize;
            Properties.Settings.Default.AutoCreatePool = _autoCreatePool;
            Properties.Settings.Default.TimeZoneId = _timeZone?.Id;
            Properties.Settings.Default.LanguagePackTag = _selectedLanguagePack?.LanguageTag;
            // Save persists the values just assigned. A null time zone or language pack is stored
            // as a null id or tag.
            Properties.Settings.Default.Save();
        }

        protected override void SaveConfiguration(EvveVex.SmartDeployment.Templates.ProxmoxGuestOS.IProxmoxGuestOsConfiguration config)
        {
            config.CpuCount = _cpuCount;
            // RamSize is edited in whole GiB and stored in MB. For example, 8 becomes 8 × 1024 =
            // 8192 MB.
            config.RamSizeMb = _ramSize * 1024;
            // The disk size is edited in GiB and stored in bytes. For example, 100 becomes 100 ×
            // 1,073,741,824 = 107,374,182,400 bytes.
            config.DiskMaxSizeBytes = _diskSize * 1073741824UL; /* = 1 GiB */
            config.TimeZoneId = _timeZone?.Id;
            config.LanguagePackTag = _selectedLanguagePack?.LanguageTag;
            // The administrator account name comes from the selected pack. When no pack is
            // selected it falls back to the name in user settings.
            config.AdministratorName = _selectedLanguagePack?.AdminAccountName ?? Properties.Settings.Default.AdministratorName;
            config.AdministratorPassword = _vmPassword;
            config.DcsAdminPassword = _dcsAdminPassword;
            config.AutoCreatePool = _autoCreatePool;

            foreach (var host in _hosts)
            {
                // Each edited host must match exactly one hypervisor by Id. No match or several
                // matches makes Single throw. _hosts is never null here because SetValues
                // substitutes an empty array.
                config.Hypervisors.Single(h => h.Id.Equals(host.Parent.Id)).ComputerName = host.CustomVmName;
            }
        }

        protected override void SetValues()
        {
            _cpuCount = Cluster.GetInstance().Configuration.CpuCount;
            // Integer division drops any part of a GiB. For example, 6000 MB loads as 5, and
            // saving that unchanged writes back 5120 MB.
            _ramSize = Cluster.GetInstance().Configuration.RamSizeMb / 1024;
            // The same truncation applies to the disk: 150,000,000,000 bytes loads as 139 GiB.
            _diskSize = Cluster.GetInstance().Configuration.DiskMaxSizeBytes / 1073741824UL; /* = 1 GiB */
            // The id comparison here is case-sensitive. An unknown or null id leaves _timeZone
            // null.
            _timeZone = TimeZoneInfo.GetSystemTimeZones().FirstOrDefault(tz =>
                tz.Id.Equals(Cluster.GetInstance().Configuration.TimeZoneId));
            var languageTag = Cluster.GetInstance().Configuration.LanguagePackTag;
            // A configuration without a language tag falls back to the last tag saved by
            // ApplyChanges in user settings.
            languageTag = languageTag ?? Properties.Settings.Default.LanguagePackTag;
            _selectedLanguagePack = SupportedLanguagePacks.FirstOrDefault(x => x.LanguageTag == languageTag);
            _vmPassword = Cluster.GetInstance().Configuration.AdministratorPassword;
            _dcsAdminPassword = Cluster.GetInstance().Configuration.DcsAdminPassword;
            _autoCreatePool = Cluster.GetInstance().Configuration.AutoCreatePool;

            // Hypervisors are sorted by Name and wrapped for per-host VM name editing. A null
            // hypervisor list yields an empty array rather than null.
            _hosts = Cluster.GetInstance().Configuration.Hypervisors?
                .Cast<EvveVex.SmartDeployment.Templates.ProxmoxGuestOS.ProxmoxHostConfiguration>()
                .OrderBy(h => h.Name)
                .Select(h => new HostStorageServerName(h))
                .ToArray() ?? new HostStorageServerName[0];
        }

        protected override void SetParameters()
        {
            var config = Cluster.GetInstance().Configuration;
            // Unlike SetValues, this lookup ignores case. An unmatched id is shown with the "not
            // set" resource text instead of a display name.
            var timeZone =
                TimeZoneInfo.GetSystemTimeZones().FirstOrDefault(tz =>
                    tz.Id.Equals(Cluster.GetInstance().Configuration.TimeZoneId,
                        StringComparison.OrdinalIgnoreCase))
                ?.DisplayName ?? Properties.Resources.ConfigParamNotSet;
            var languageTag = config.LanguagePackTag ?? Properties.Settings.Default.LanguagePackTag;
            // Building the summary also writes the resolved language tag and administrator name
            // back into the shared configuration, so calling it changes that configuration.
            config.LanguagePackTag = languageTag;
            var languagePack = SupportedLanguagePacks.FirstOrDefault(lp => lp.LanguageTag == languageTag)
                               ?.Description ?? Properties.Resources.ConfigParamNotSet;
            config.AdministratorName = SupportedLanguagePacks.FirstOrDefault(x => x.LanguageTag == languageTag)
                                                                ?.AdminAccountName ?? Properties.Settings.Default.AdministratorName;
            // Unlike SetValues, this reads Hypervisors without a null check. Each host adds one
            // row whose label is formatted with the host name and whose value is its ComputerName.
            var hostParameters = Cluster.GetInstance().Configuration.Hypervisors
                .OrderBy(h => h.Name)
                .Select(h => new ConfigParameter(string.Format(Properties.Resources.VmConfigParamVmName, h.Name), h.ComputerName));

            // The six fixed rows show sizes converted to whole GiB and the pool flag as a Yes/No
            // resource string. The per-host rows follow them in name order.
            Parameters = new []
            {
                new ConfigParameter(Properties.Resources.VmConfigCpu, config.CpuCount),
                new ConfigParameter(Properties.Resources.VmConfigRam, config.RamSizeMb / 1024),
                new ConfigParameter(Properties.Resources.VmConfigDisk, config.DiskMaxSizeBytes / 1073741824UL),
                new ConfigParameter(Properties.Resources.VmConfigTimeZone, timeZone),
                new ConfigParameter(Properties.Resources.VmConfigLanguagePack, languagePack),
                new ConfigParameter(Properties.Resources.VmConfigAutoCreatePool, config.AutoCreatePool ? Properties.Resources.OptionYes : Properties.Resources.OptionNo),
            }.Concat(hostParameters).ToArray();
        }
    }
}
