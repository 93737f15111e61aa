using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using EvveVex.SmartDeployment.Clients.Common.WpfHelper;
using EvveVex.SmartDeployment.Engine.Common;
using EvveVex.SmartDeployment.Engine.Common.Validation;
using EvveVex.SmartDeployment.Templates.ProxmoxGuestOS;
using ProxmoxDeploymentWizard.Helper;
using ProxmoxDeploymentWizard.Model;

namespace ProxmoxDeploymentWizard.ViewModel.Template
{
    /// <summary>
    /// Base of the view models of the configuration sections (hosts, networks, VMs, pool): a section shows its
    /// parameters in the main window, opens its window, and saves what the user entered into the configuration.
    /// </summary>
    public abstract class ConfigurationSectionViewModel : BindableBase
    {
        #region Fields

        private readonly WizardPage _page;
        private ConfigParameter[] _parameters;
        private string _validationMessage;
        private bool _saved;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new section.
        /// </summary>
        /// <param name="page">The window of the section.</param>
        /// <param name="displayName">The name of the section.</param>
        protected ConfigurationSectionViewModel(WizardPage page, string displayName)
        {
            _page = page;
            DisplayName = displayName;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the name of the section.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Gets or sets the values of the section as the main window lists them.
        /// </summary>
        public ConfigParameter[] Parameters
        {
            get => _parameters;
            set
            {
                _parameters = value;
                RaisePropertyChanged(nameof(Parameters));
            }
        }

        /// <summary>
        /// Gets the validation messages of the section, empty when the section is valid.
        /// </summary>
        public string ValidationMessage
        {
            get => _validationMessage;
            private set
            {
                _validationMessage = value;
                RaisePropertyChanged(nameof(ValidationMessage));
            }
        }

        /// <summary>
        /// Gets whether the resources of the VMs may still be changed: not once the deployment has started.
        /// </summary>
        public bool CanEditVmResources => Cluster.GetInstance().DeploymentState == DeploymentStateEnum.FirstTry;

        /// <summary>
        /// Gets the command that opens the window of the section.
        /// </summary>
        public RelayCommand OpenConfigSectionCommand { get; private set; }

        /// <summary>
        /// Gets the command that saves the section and closes its window.
        /// </summary>
        public RelayCommand SaveConfigSectionCommand { get; private set; }

        /// <summary>
        /// Gets or sets the action that closes the window of the section.
        /// </summary>
        public Action CloseAction { get; set; }

        /// <summary>
        /// Gets or sets the message boxes of the section's window.
        /// </summary>
        public IMessageBoxService MessageBoxService { get; set; }

        /// <summary>
        /// Gets or sets the service that opens the section's window from the main window.
        /// </summary>
        public IDialogService MainDialogService { get; set; }

        /// <summary>
        /// Gets or sets the message boxes of the main window.
        /// </summary>
        public IMessageBoxService MainMessageBoxService { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Creates the commands and reads the values of the section from the configuration.
        /// </summary>
        protected void InitializeBase()
        {
            OpenConfigSectionCommand = new RelayCommand(OpenConfigSection);
            SaveConfigSectionCommand = new RelayCommand(SaveConfigSection, ValidateFields);
            SetValues();
            SetParameters();
        }

        /// <summary>
        /// Lists the values of every section again from the configuration.
        /// </summary>
        public static void SetParametersSections()
        {
            foreach (var section in DeploymentConfigurationSectionViewModel.SectionsViewModel)
                section.SetParameters();
        }

        /// <summary>
        /// Validates the configuration section by section; each section shows its messages.
        /// </summary>
        public static void ValidateSections()
        {
            var configuration = Cluster.GetInstance().Configuration;
            foreach (var section in DeploymentConfigurationSectionViewModel.SectionsViewModel)
                section.ValidationMessage = string.Join(Environment.NewLine, section.ValidateSection(configuration).Select(r => r.Message));
        }

        /// <summary>
        /// Called by the section's window when it closes: what was not saved is read again from the configuration.
        /// </summary>
        public void SectionConfigurationWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!_saved)
                SetValues();
        }

        /// <summary>
        /// Returns whether the fields of the window are filled in well enough to save.
        /// </summary>
        protected virtual bool ValidateFields(object obj)
        {
            return true;
        }

        /// <summary>
        /// Returns the validation results of the configuration that belong to this section.
        /// </summary>
        protected abstract IEnumerable<ValidationResult> ValidateSection(IProxmoxGuestOsConfiguration config);

        /// <summary>
        /// Checks what the configuration's validation does not; tells the user and returns false when it fails.
        /// </summary>
        protected virtual bool ValidateSectionAdditional()
        {
            return true;
        }

        /// <summary>
        /// Called once the section is saved into the configuration.
        /// </summary>
        protected virtual void ApplyChanges()
        {
            SetParameters();
            ValidationMessage = string.Empty;
        }

        /// <summary>
        /// Writes the values of the section into the given configuration.
        /// </summary>
        protected abstract void SaveConfiguration(IProxmoxGuestOsConfiguration config);

        /// <summary>
        /// Reads the values of the section from the configuration.
        /// </summary>
        protected abstract void SetValues();

        /// <summary>
        /// Lists the values of the section from the configuration.
        /// </summary>
        protected abstract void SetParameters();

        private void OpenConfigSection(object obj)
        {
            try
            {
                _saved = false;
                SetValues();
                MainDialogService.ShowDialog(_page, this);
            }
            catch (Exception ex)
            {
                Log.LogError(ex);
                MainMessageBoxService.Show(ex.Message, DisplayName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SaveConfigSection(object obj)
        {
            // The section is first saved into a copy of the configuration and validated there.
            var copy = (IProxmoxGuestOsConfiguration)Cluster.GetInstance().CloneConfiguration();
            SaveConfiguration(copy);
            var errors = ValidateSection(copy).Where(r => r.Severity == ValidationResult.IssueSeverity.Error).ToArray();
            if (errors.Length > 0)
            {
                MessageBoxService.Show(string.Join(Environment.NewLine, errors.Select(r => r.Message)), DisplayName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!ValidateSectionAdditional())
                return;

            SaveConfiguration(Cluster.GetInstance().Configuration);
            _saved = true;
            ApplyChanges();
            CloseAction?.Invoke();
        }

        #endregion Methods
    }
}
