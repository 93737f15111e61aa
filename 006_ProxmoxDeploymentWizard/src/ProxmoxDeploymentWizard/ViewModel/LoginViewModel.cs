using System;
using System.Security;
using System.Windows;
using System.Windows.Threading;
using EvveVex.SmartDeployment.Clients.Common.WpfHelper;
using ProxmoxDeploymentWizard.Properties;
using ProxmoxDeploymentWizard.Model;
using ProxmoxDeploymentWizard.Helper;

namespace ProxmoxDeploymentWizard.ViewModel
{
    /// <summary>
    /// View model for logging in to the cluster.
    /// </summary>
    public class LoginViewModel : BindableBase
    {
        #region Fields

        private string _clusterAddress;
        private string _clusterUserName;
        private SecureString _clusterPassword;
        private string _ssyAddress;
        private SecureString _ssyPassword;
        private bool _isLoggedIn;
        private bool _isProgress;
        private string _progressSatusText;
        #endregion Fields

        #region Constructors

        public LoginViewModel()
        {
            Initialize();
        }

        #endregion Constructors

        #region Properties

        public Action CloseAction { get; set; }

        public IMessageBoxService MessageBoxService { get; set; }

        public RelayCommand LoginCommand { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            SetValues();
            LoginCommand = new RelayCommand(Login, ValidateFields);
        }

        /// <summary>
        /// Sets the values.
        /// </summary>
        private void SetValues()
        {
            _clusterAddress = Settings.Default.ClusterAddress;
            _clusterUserName = Settings.Default.ClusterUserName;

            if (Wizard.GetInstance().WizardType == WizardType.UnattendedDeploy)
            {
                UnattendedDeploy parameters = (UnattendedDeploy)Wizard.GetInstance().CommandParameters;
                if (parameters.Credential != null)
                {
                    _clusterUserName = parameters.Credential.UserName;
                    _clusterPassword = parameters.Credential.SecurePassword;
                }

                _clusterAddress = parameters.InitialConnectionHost ?? parameters.ClusterAddress ?? _clusterAddress;

                Application.Current.Dispatcher.BeginInvoke
                                    (DispatcherPriority.Input, new Action(() =>
                                    {
                                        LoginCommand.Execute(null);
                                    }));
            }

            _isProgress = false;
            _progressSatusText = Properties.Resources.StatusReady;
            _isLoggedIn = false;
        }
        /// <summary>
        /// Gets or sets the cluster address.
        /// </summary>
        /// <value>
        /// The cluster address.
        /// </value>
        public string ClusterAddress
        {
            get
            {
                return _clusterAddress;
            }
            set
            {
                _clusterAddress = value;
                RaisePropertyChanged("ClusterAddress");
                LoginCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Gets or sets the name of the cluster user.
        /// </summary>
        /// <value>
        /// The name of the cluster user.
        /// </value>
        public string ClusterUserName
        {
            get
            {
                return _clusterUserName;
            }
            set
            {
                _clusterUserName = value;
                RaisePropertyChanged("ClusterUserName");
                LoginCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Gets or sets the cluster password.
        /// </summary>
        /// <value>
        /// The cluster password.
        /// </value>
        public SecureString ClusterPassword
        {
            get
            {
                return _clusterPassword;
            }
            set
            {
                _clusterPassword = value;
                RaisePropertyChanged("ClusterPassword");
                LoginCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Gets or sets the SSY address.
        /// </summary>
        /// <value>
        /// The SSY address.
        /// </value>
        public string SsyAddress
        {
            get
            {
                return _ssyAddress;
            }
            set
            {
                _ssyAddress = value;
                RaisePropertyChanged("SsyAddress");
                LoginCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Gets or sets the SSY password.
        /// </summary>
        /// <value>
        /// The SSY password.
        /// </value>
        public SecureString SsyPassword
        {
            get
            {
                return _ssyPassword;
            }
            set
            {
                _ssyPassword = value;
                RaisePropertyChanged("SsyPassword");
                LoginCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is scalability.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is scalability; otherwise, <c>false</c>.
        /// </value>
        public bool IsScalability
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this <see cref="LoginViewModel"/> is ready.
        /// </summary>
        /// <value>
        ///   <c>true</c> if ready; otherwise, <c>false</c>.
        /// </value>
        public bool IsReady
        {
            get
            {
                return !IsProgress;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is progress.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is progress; otherwise, <c>false</c>.
        /// </value>
        public bool IsProgress
        {
            get
            {
                return _isProgress;
            }
            set
            {
                _isProgress = value;
                RaisePropertyChanged("IsReady");
                RaisePropertyChanged("IsProgress");
            }
        }
        /// <summary>
        /// Gets or sets the progress satus text.
        /// </summary>
        /// <value>
        /// The progress satus text.
        /// </value>
        public string ProgressStatusText
        {
            get
            {
                return _progressSatusText;
            }
            set
            {
                _progressSatusText = value;
                RaisePropertyChanged("ProgressStatusText");
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is logged in.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is logged in; otherwise, <c>false</c>.
        /// </value>
        public bool IsLoggedIn
        {
            get
            {
                return _isLoggedIn;
            }
            set
            {
                if (value != _isLoggedIn)
                {
                    _isLoggedIn = value;
                    RaisePropertyChanged("IsLoggedIn");
                }
            }
        }

        /// <summary>
        /// Command for change login state.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private async void Login(object parameter)
        {
            Settings.Default.ClusterAddress = _clusterAddress;
            Settings.Default.ClusterUserName = _clusterUserName;
            Settings.Default.Save();

            IsProgress = true;
            Cluster.GetInstance().ProgressChanged += LoginViewModel_ProgressChanged;

            try
            {
                await Cluster.GetInstance().ConnectAndQueryData(_ssyAddress, _ssyPassword, _clusterAddress, _clusterUserName, _clusterPassword);

                IsLoggedIn = true;
                ProgressStatusText = Properties.Resources.StatusReady;
            }
            catch (Exception error)
            {
                IsLoggedIn = false;
                ProgressStatusText = Properties.Resources.StatusLoginFailed;
                if (Wizard.GetInstance().WizardType == WizardType.UnattendedDeploy)
                {
                    Environment.Exit(-1);
                }

                MessageBoxService.Show(error.Message, Properties.Resources.LoginDisplayName,
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            finally
            {
                Cluster.GetInstance().ProgressChanged -= LoginViewModel_ProgressChanged;
                IsProgress = false;
            }

            if (IsLoggedIn)
            {
                CloseAction();
            }
        }

        private void LoginViewModel_ProgressChanged(string status)
        {
            ProgressStatusText = status;
        }

        /// <summary>
        /// Validates the fields.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns></returns>
        private bool ValidateFields(object parameter)
        {
            bool validateSsy = true;

            if (IsScalability)
            {
                validateSsy = (!string.IsNullOrWhiteSpace(_ssyAddress) && SsyPassword?.Length > 0);
            }

            return (!string.IsNullOrWhiteSpace(_clusterAddress) && !string.IsNullOrWhiteSpace(_clusterUserName)
                    && ClusterPassword?.Length > 0) && validateSsy;
        }
        #endregion Methods
    }
}
