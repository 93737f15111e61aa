/*
 * Code-behind for the wizard's main window, which runs the startup sequence and the shutdown
 * sequence. On load it first asks, or reads from command parameters, the scenario and the Windows
 * version. It then either hands off to the download page and closes, or initializes the cluster
 * singleton, fills its guest OS configuration from application settings, shows a modal login and
 * swaps in the configuration layout. The window also serves as the dialog and message box service
 * for its view models. On closing it stops the engine, cancels downloads, may zip and push local
 * logs to the hypervisor hosts, and then ends the process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using EvveVex.Integrations.Common.Core;
using EvveVex.SmartDeployment.Actions.GuestOs;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Engine.Common;
using EvveVex.SmartDeployment.Templates.Helpers;
using EvveVex.SmartDeployment.Templates.ProxmoxGuestOS;
using ProxmoxDeploymentWizard.Helper;
using ProxmoxDeploymentWizard.Model;
using ProxmoxDeploymentWizard.ViewModel;
using ProxmoxDeploymentWizard.ViewModel.Template;
using Cluster = ProxmoxDeploymentWizard.Model.Cluster;
using MessageBox = System.Windows.MessageBox;

namespace ProxmoxDeploymentWizard.View
{
    public partial class MainWindow : IDialogService, IMessageBoxService
    {
        private bool _loginShown;

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Yields null when the DataContext is not a MainViewModel, so callers must check it or
        /// accept a NullReferenceException.
        /// </summary>
        private MainViewModel MainWindowDataContext => DataContext as MainViewModel;

        /// <summary>
        /// The order matters: scenario and version must be chosen before the settings are loaded,
        /// because LoadSettingsForProxmoxGuestOsTemplate reads WindowsVersion and WinType from the
        /// cluster singleton. Login must succeed before the configuration layout is shown and files
        /// are downloaded.
        /// </summary>
        public async Task InitializeProxmoxConnection()
        {
            var wizardController = WizardController.GetInstance();

            var mainViewModel = MainWindowDataContext;
            // Fails fast if the XAML did not assign a MainViewModel, before any service is wired.
            if (mainViewModel == null)
                throw new ArgumentNullException(nameof(mainViewModel));

            // The view model is wired to this window's Close and dialog services first, so that
            // any page shown later can close the window or open dialogs.
            mainViewModel.CloseAction = Close;
            mainViewModel.DialogService = this;
            mainViewModel.MessageBoxService = this;

            // A false result means the user cancelled the selection page; the method then returns
            // with the window left open and nothing initialized.
            if (!SelectProxmoxGuestOsConfigurationScenario())
                return;

            if ( !SelectProxmoxGuestOsConfigurationWindowsVersion())
                return;

            // The download-only scenario never reaches cluster initialization or login; it shows
            // the download page and then closes this window.
            if ( Cluster.GetInstance().Scenario == ProxmoxGuestOsConfigurationScenario.DownloadStandalone )
            {
                // The main UI is disabled while the download page is awaited.
                MainWindowDataContext.UiEnabled = false;
                await WizardController.GetInstance().ShowPageAsync(this, WizardPage.DownloadWindow);
                Close();
                return;
            }

            // Cluster.Initialize runs before the settings are loaded, which write into
            // Cluster.GetInstance().Configuration.
            await Cluster.GetInstance().Initialize();

            LoadSettingsForProxmoxGuestOsTemplate();
            // A failed or cancelled login stops the sequence here, so no deployment section is
            // created.
            if (!LoginToEnvironment())
                return;

            mainViewModel.IsConnectionInProgress = false;
            // The window itself is passed as both the dialog service and the message box service.
            var deploymentViewModel = new DeploymentConfigurationSectionViewModel(this, this);
            __MainView.Content = new  Layout.ConfigurationSectionLayout()
            {
                  DataContext = deploymentViewModel
            };

            // The installation media is downloaded only after login, using the configuration that
            // was filled above.
            await mainViewModel.DownloadInstallationFilesAsync();

            // In non-interactive runs, deployment starts as soon as the download completes, with
            // no user click.
            if (!App.IsHumanInteractiveMode)
            {
                await mainViewModel.DeployCommand.ExecuteAsync();
            }
        }

        /// <summary>
        /// This async void handler is the entry point of the whole wizard flow, started when the
        /// window loads.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await InitializeProxmoxConnection();

        }

        /// <summary>
        /// Copies the application settings into the shared guest OS configuration and derives a few
        /// values from them. For a new cluster it generates an admin password; for unattended runs
        /// it then overrides values with the command parameters.
        /// </summary>
        private void LoadSettingsForProxmoxGuestOsTemplate()
        {
            IProxmoxGuestOsConfiguration configuration = Cluster.GetInstance().Configuration;
            var  winType = Cluster.GetInstance().WinType;
            // Built-in defaults

            string sysprepIsoPath;
            // Picks the sysprep ISO setting from the version and edition pair. For example,
            // Server2022 with Core reads InstallationMediaCore2022.
            switch(Cluster.GetInstance().WindowsVersion)
            {
                case KnownWindowsVersion.Server2019:
                    sysprepIsoPath = winType == OperatingSystemType.Core ? Properties.Settings.Default.InstallationMediaCore2019 : Properties.Settings.Default.InstallationMedia2019;
                    break;
                case KnownWindowsVersion.Server2022:
                    sysprepIsoPath = winType == OperatingSystemType.Core ? Properties.Settings.Default.InstallationMediaCore2022 : Properties.Settings.Default.InstallationMedia2022;
                    break;
                case KnownWindowsVersion.Server2025:
                    sysprepIsoPath = winType == OperatingSystemType.Core ? Properties.Settings.Default.InstallationMediaCore2025 : Properties.Settings.Default.InstallationMedia2025;
                    break;
                // The default branch covers Server2016 and any other version value; only the full
                // edition is accepted there.
                default:
                    if ( winType == OperatingSystemType.Core )
                    {
                        Log.LogError(Properties.Resources.Server2016NotSupported);
                        // Environment.Exit ends the process, so the fallback media assignment
                        // below runs only for the full edition.
                        Environment.Exit(1);
                    }
                    sysprepIsoPath = Properties.Settings.Default.InstallationMedia;
                    break;
            }
            // Relative setting paths are resolved against the current working directory.
            configuration.SysprepIsoPath = Path.GetFullPath(sysprepIsoPath);
            configuration.PluginInstallerPath = Path.GetFullPath(Properties.Settings.Default.EvveVexPluginInstallerPath);
            configuration.WindowsVersion = Cluster.GetInstance().WindowsVersion;
            configuration.SysprepImageName = Properties.Settings.Default.DefaultImageName;
            configuration.CpuCount = Properties.Settings.Default.CpuCount;
            configuration.CpuProcessor = Properties.Settings.Default.CpuProcessor;
            // The RamSize setting is in gigabytes; for example, 8 becomes 8192 MB.
            configuration.RamSizeMb = Properties.Settings.Default.RamSize * 1024;
            // The 1024UL factor makes the product unsigned 64-bit, so that large sizes do not
            // overflow int. For example, 100 becomes 107,374,182,400 bytes.
            configuration.DiskMaxSizeBytes = Properties.Settings.Default.DiskSize * 1024UL * 1024 * 1024;
            configuration.PreferredRamSize = Properties.Settings.Default.PreferredRamSize;
            configuration.PreferredCpuCount = Properties.Settings.Default.PreferredCpuCount;
            configuration.PreferredDiskSize = Properties.Settings.Default.PreferredDiskSize;
            configuration.VmBIOS = Properties.Settings.Default.VmBIOS;
            configuration.ScsiHardware = Properties.Settings.Default.ScsiHardware;
            configuration.NetworkModel = Properties.Settings.Default.NetworkModel;
            configuration.VirtualMachineAgent = Properties.Settings.Default.VirtualMachineAgent;
            configuration.VmHardwareModel = Properties.Settings.Default.VmHardwareModel;
            configuration.VmArchitecture = Properties.Settings.Default.VmArchitecture;
            configuration.VmMemoryBalloon = Properties.Settings.Default.VmMemoryBalloon;
            configuration.VmSockets = Properties.Settings.Default.VmSockets;
            configuration.OStype = Properties.Settings.Default.OStype;
            configuration.TimeoutInMinutes = Properties.Settings.Default.TimeoutInMinutes;
            // The time zone comes from the machine that runs the wizard, not from any setting.
            configuration.TimeZoneId = TimeZoneInfo.Local.Id;
            configuration.LicenseKey = Properties.Settings.Default.LicenseKey;
            configuration.MirrorBandwidthWeight = Properties.Settings.Default.MirrorBandwidthWeight;
            configuration.TargetBandwidthWeight = Properties.Settings.Default.TargetBandwidthWeight;
            configuration.LanguagePackTag = Properties.Settings.Default.LanguagePackTag;
            configuration.Prefix = Properties.Settings.Default.Prefix;
            configuration.AutoCreatePool = Properties.Settings.Default.AutoCreatePool;
            configuration.AdministratorName = Properties.Settings.Default.AdministratorName;
            configuration.PinVmInitiatorIqn = Properties.Settings.Default.PinVmInitiatorIqn;
            configuration.PinHostInitiatorIqn = Properties.Settings.Default.PinHostInitiatorIqn;
            configuration.LogFolder = Properties.Settings.Default.LogFolder;


            // Only the new-cluster scenario gets a generated password; other scenarios keep
            // whatever the configuration already holds.
            if (Cluster.GetInstance().Scenario == ProxmoxGuestOsConfigurationScenario.DeployNewCluster)
            {
                string password;

                // Generation repeats until Validator.CheckPassword accepts the result, so the
                // stored password always meets that check.
                do
                {
                    password = EvveVex.Integrations.Common.Core.Helper.GeneratePassword();
                } while ( !Validator.CheckPassword(password, out _) );

                // The same generated value is assigned to both the administrator password and
                // DcsAdminPassword.
                configuration.AdministratorPassword = password.ToSecureString();
                configuration.DcsAdminPassword = password.ToSecureString();

                if (configuration is IProxmoxGuestOsDeploymentConfiguration deploymentConfiguration)
                {
                    deploymentConfiguration.PoolManagementUsername = "";
                }
            }

            // Unattended values are applied last, so they replace the generated passwords set
            // above.
            if(Wizard.GetInstance().WizardType == WizardType.UnattendedDeploy)
            {
                var inputParams = (UnattendedDeploy)Wizard.GetInstance().CommandParameters;
                configuration.AdministratorPassword = inputParams.AdministratorPassword;
                configuration.DcsAdminPassword = inputParams.DcsAdminPassword;
                configuration.XmlConfigurationPath = inputParams.XmlConfigurationPath;
                configuration.SkipNslookupValidation = inputParams.NsLookupSuppress;
                configuration.LoadExpertPoolConfigEnabled = inputParams.LoadExpertPoolConfigEnabled;

                // In unattended runs this flag is always set to true, whatever the input
                // parameters say.
                configuration.ExpertPoolConfigPopupShown = true;
            }
        }

        /// <summary>
        /// Shows the login window modally, owned by this window, and reports whether the login view
        /// model ended up logged in.
        /// </summary>
        private bool LoginToEnvironment()
        {
            var loginWindow = new LoginWindow();
            var loginViewModel = loginWindow.DataContext as LoginViewModel;
            // The LoginWindow XAML must provide a LoginViewModel as its DataContext; otherwise
            // this line throws.
            loginViewModel.CloseAction = () => loginWindow.Close();

            loginViewModel.MessageBoxService = loginWindow;

            loginWindow.DataContext = loginViewModel;
            loginWindow.Owner = this;
            // ShowDialog blocks until the login window closes, either through CloseAction or by
            // the user.
            loginWindow.ShowDialog();

            if (!loginViewModel.IsLoggedIn) return false;

            var mainViewModel = MainWindowDataContext;
            // The displayed login info is copied from the cluster singleton, which the login flow
            // is expected to have filled.
            if (mainViewModel != null) mainViewModel.LoggedInInfo = Cluster.GetInstance().LoggedInInfo;
            return true;
        }

        /// <summary>
        /// Adds the pool configuration section to the shared static section list, or removes it,
        /// according to AutoCreatePool. It then rebuilds the layout so the change shows.
        /// </summary>
        public void TogglePoolSection()
        {
            var configuration = Cluster.GetInstance().Configuration;

            var deploymentViewModel = new DeploymentConfigurationSectionViewModel(this, this);
            var sections = DeploymentConfigurationSectionViewModel.SectionsViewModel;

            if (configuration.AutoCreatePool)
            {
                // The Any check keeps repeated calls from adding a second pool section.
                if (!sections.Any(x => x is PoolConfigurationSectionViewModel))
                {
                    DeploymentConfigurationSectionViewModel.SectionsViewModel = sections.Concat(new []
                    {
                        new PoolConfigurationSectionViewModel()
                    }).ToArray();
                }
            }
            else
            {
                // The filter removes every pool section; on an empty list it yields an empty
                // array.
                DeploymentConfigurationSectionViewModel.SectionsViewModel = sections.Where(x => !(x is PoolConfigurationSectionViewModel)).ToArray();
            }

            // Replacing Content with a new layout and view model forces the section list to render
            // again.
            __MainView.Content = new Layout.ConfigurationSectionLayout()
            {
                DataContext = deploymentViewModel
            };
        }


        /// <summary>
        /// In every path that is not cancelled, this ends with Environment.Exit(-1), so closing the
        /// window always ends the process, not just the window.
        /// </summary>
        private async void Window_Closing(object sender, CancelEventArgs e)
        {
            Log.Write($"Window_Closing. IsHumanInteractiveMode:{App.IsHumanInteractiveMode}, DownloadInProgress:{MainWindowDataContext.DownloadInProgress}, DeploymentState:{Cluster.GetInstance().DeploymentState}");
            // Unattended runs have no prompt. A close is refused only while a download is running
            // and deployment has not yet started.
            if (!App.IsHumanInteractiveMode)
            {
                if(MainWindowDataContext.DownloadInProgress && Cluster.GetInstance().DeploymentState != DeploymentStateEnum.InProgress)
                {
                    e.Cancel = true;
                    Log.Write($"Window_Closing. Canceling");
                    return;
                }
            }
            else
            {
                // In interactive mode, the user is asked only while an engine step is running.
                // Answering No cancels the close and leaves the engine untouched.
                if (WizardController.GetInstance().EngineController.IsStepRunning && MessageBox.Show(this, Properties.Resources.DeploymentAbortNotification, Properties.Resources.CaptionWarning, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                {
                    if (e != null)
                        e.Cancel = true; //prevent window closing
                    return;
                }

                // Action threads are aborted before Exit, so that Exit does not wait on running
                // steps.
                WizardController.GetInstance().EngineController.Engine.AbortActionThreads();
            }

            // Any exception from Exit is swallowed, and the finally block still disposes the
            // engine.
            try
            {
                // Abort engine
                Log.Write($"Window_Closing EngineController.Exit()");
                WizardController.GetInstance().EngineController.Exit();
            }
            catch
            {
            }
            finally
            {
                WizardController.GetInstance().EngineController.Engine.Dispose();
            }

            // Cancel download
            MainWindowDataContext?.Downloader?.Cancel();

            // Deployment started - upload GUI logs to all hypervisor hosts
            if (Cluster.GetInstance().DeploymentState == DeploymentStateEnum.InProgress || Cluster.GetInstance().DeploymentState == DeploymentStateEnum.Finished)
            {
                // Logs are copied only once deployment has started or finished, since only then
                // can hosts exist to receive them.
                CopyDimPLogsToVms();
            }
            
            Log.Write($"Window_Closing. Exit()");
            Environment.Exit(-1);
        }

        /// <summary>
        /// Zips the local GUI log and InstallLog.txt once and copies that zip to every hypervisor
        /// host that passes a connection check. The local zip is then deleted. Every exception is
        /// logged rather than thrown, so closing continues.
        /// </summary>
        private void CopyDimPLogsToVms()
        {
            try
            {
                var vmList = new List<string>();

                NetworkCredential credentials = null;

                var configuration = Cluster.GetInstance().Configuration;
                if (configuration != null)
                {
                    // The targets are the hypervisor ComputerName values from the configuration,
                    // despite the VM naming.
                    var hostsIps = configuration.Hypervisors.Select(x => x.ComputerName).ToList();
                    vmList.AddRange(hostsIps);

                    var adminUsername = configuration.AdministratorName;
                    var adminPasswordSecureString = configuration.AdministratorPassword;
                    // All hosts share one credential, built from the configured administrator name
                    // and password.
                    credentials = new NetworkCredential(adminUsername, adminPasswordSecureString);
                }

                // With no configuration or no hypervisors, the list is empty and nothing is zipped
                // or sent.
                if (!vmList.Any())
                {
                    Log.LogInfo("CopyDimpLogsToVms(): No VMs found in configuration.");
                    return;
                }

                var popupLock = new object();
                var popupShown = false;
                string zipFileName = null;

                // Hosts are handled in parallel. An exception on one host is caught inside the
                // loop body, so the other hosts still get the file.
                System.Threading.Tasks.Parallel.ForEach(vmList, (VM) =>
                {
                    try
                    {
                        // SMB checking is switched off here and WMI checking stays on. Only hosts
                        // that pass this check go on to zip creation and copying.
                        var action = new ConnectionPrerequisite
                        {
                            ComputerName = VM,
                            Credential = credentials,
                            DontCheckSmb = true,
                            DontCheckWmi = false
                        };

                        var task = action.Execute();

                        if (task.State == ResultState.Passed)
                        {
                            // The lock and the popupShown flag make sure the info box and the zip
                            // are created once, by the first host to pass the check, while the
                            // other threads wait on the lock.
                            lock (popupLock)
                            {
                                if (!popupShown)
                                {
                                    // The info box appears only in the default interactive UI;
                                    // unattended runs still build the zip silently.
                                    if(Wizard.GetInstance().WizardType == WizardType.DefaultUI)
                                    MessageBox.Show(Properties.Resources.UploadDimPZipFileInfo, "Information", System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);

                                    // create zip
                                    var logFiles = new[]
                                    {

                                               Log.LogFileName,
                                        @"InstallLog.txt"
                                    };

                                    // The name includes a local timestamp down to the second, in
                                    // yyyyMMdd-HHmmss form. The file is written to the current
                                    // working directory.
                                    zipFileName = $"dimplogs-{DateTime.Now:yyyyMMdd-HHmmss}.zip";
                                    using (var zip = ZipFile.Open(zipFileName, ZipArchiveMode.Create))
                                    {
                                        foreach (var file in logFiles)
                                        {
                                            // Missing log files are skipped, so the zip may hold
                                            // one entry, two entries or none.
                                            if (File.Exists(file))
                                            {
                                                zip.CreateEntryFromFile(file, Path.GetFileName(file));
                                            }
                                        }
                                    }
                                    popupShown = true;
                                }
                            }

                            // Each passing host copies the same local zip into the same named file
                            // in a fixed remote folder. Overwrite is set, so an existing copy
                            // there is replaced.
                            if (!string.IsNullOrEmpty(zipFileName))
                            {
                                // Distribute the single zip file
                                var distributeAction = new DistributeFileInstallAction
                                {
                                    ComputerName = VM,
                                    Credential = credentials,
                                    SourcePath = Path.GetFullPath(zipFileName),
                                    DestinationPath = Path.GetFullPath($@"C:\Program Files\EvveVex\dimplogs\{zipFileName}"),
                                    SkipIfExists = false,
                                    Overwrite = true
                                };

                                // The copy result is only logged; a failed copy does not stop or
                                // retry anything.
                                var distributeTask = distributeAction.Execute();

                                if (distributeTask.State == ResultState.Passed)
                                {
                                    Log.LogInfo($"CopyDimpLogsToVms(): Successfully copied the file '{zipFileName}' to the remote VM '{VM}'");
                                }
                                else
                                {
                                    Log.LogError($"CopyDimpLogsToVms(): Failed to copy the file '{zipFileName}' to the remote VM '{VM}'");
                                }
                            }
                        }
                        else
                        {
                            Log.LogError($"CopyDimpLogsToVms(): Failed to connect to the remote VM '{VM}'");
                        }
                    }
                    catch (Exception vmEx)
                    {
                        Log.LogError(vmEx);
                    }
                });

                // If no host passed the check, zipFileName stays null. File.Exists returns false
                // for null, so nothing is deleted.
                if (File.Exists(zipFileName))
                {
                    File.Delete(zipFileName);
                }
            }
            catch (Exception outerEx)
            {
                Log.LogError(outerEx);
            }
        }


        #region IDialogService Member
        /// <summary>
        /// These explicit interface members pass this window to WizardController as the owner of
        /// each page.
        /// </summary>
        void IDialogService.ShowDialog(WizardPage page)
        {
            WizardController.GetInstance().ShowPage(this, page);
        }

        void IDialogService.ShowDialog(WizardPage page, object dataContext)
        {
            WizardController.GetInstance().ShowPage(this, page, dataContext);
        }

        #endregion

        #region IMessageBoxService Member
        /// <summary>
        /// Message boxes are owned by this window, so they stay on top of it.
        /// </summary>
        MessageBoxResult IMessageBoxService.Show(string message, string caption)
        {
            return MessageBox.Show(this, message, caption);
        }

        MessageBoxResult IMessageBoxService.Show(string message, string caption,
            System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage image)
        {
            return MessageBox.Show(this, message, caption, button, image);
        }

        async Task IDialogService.ShowDialogAsync(WizardPage page)
        {
            await WizardController.GetInstance().ShowPageAsync(this, page);
        }

        async Task IDialogService.ShowDialogAsync(WizardPage page, object dataContext)
        {
            await WizardController.GetInstance().ShowPageAsync(this, page, dataContext);
        }
        #endregion

        /// <summary>
        /// Sets the cluster scenario according to the wizard type. It returns false only when the
        /// interactive selection page is cancelled. Wizard types without a case leave the scenario
        /// unchanged and return true.
        /// </summary>
        private bool SelectProxmoxGuestOsConfigurationScenario()
        {
            switch ( Wizard.GetInstance().WizardType )
            {
                case WizardType.DefaultUI:
                {
                    // Each option's id is the integer value of its scenario enum, so
                    // SelectedOption can be cast straight back below.
                    SelectionOptionViewModel[] options = new[]
                    {
                        new SelectionOptionViewModel((int) ProxmoxGuestOsConfigurationScenario.DeployNewCluster, Properties.Resources.SelectScenarioDeployment),
                        new SelectionOptionViewModel((int) ProxmoxGuestOsConfigurationScenario.DownloadStandalone, Properties.Resources.DownloadDisplayName)
                    };

                    var viewModel = new SelectionViewModel(Properties.Resources.SelectScenarioDisplayName, Properties.Resources.SelectScenarioDescription, options);
                    var result = WizardController.GetInstance().ShowPage(this, WizardPage.SelectionWindow, viewModel);

                    // A null or false dialog result counts as cancel.
                    if (!result.GetValueOrDefault(false))
                        return false;

                    // The selected option id is converted back to the enum. For example, picking
                    // the download option gives DownloadStandalone.
                    Cluster.GetInstance().Scenario = (ProxmoxGuestOsConfigurationScenario)viewModel.SelectedOption;
                    break;
                }
                case WizardType.UnattendedDeploy:
                {
                    var parameters = (UnattendedDeploy)Wizard.GetInstance().CommandParameters;
                    Cluster.GetInstance().Scenario = parameters.Scenario;
                    break;
                }
                // A download-only run skips the prompt and always uses the standalone download
                // scenario.
                case WizardType.UnattendedDownload:
                {
                    Cluster.GetInstance().Scenario = ProxmoxGuestOsConfigurationScenario.DownloadStandalone;
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Sets the Windows version and edition on the cluster, by prompting the user or by reading
        /// them from parameters. It returns false only when the prompt is cancelled.
        /// </summary>
        private bool SelectProxmoxGuestOsConfigurationWindowsVersion()
        {
            switch ( Wizard.GetInstance().WizardType )
            {
                // Unattended download sets no version here, so the cluster keeps its current
                // version values.
                case WizardType.UnattendedDownload:
                    break;
                case WizardType.DefaultUI:
                {
                    var scenario = Cluster.GetInstance().Scenario;
                    // Both scenarios offered by the selection page get the version prompt; any
                    // other scenario skips it and returns true.
                    if ( scenario == ProxmoxGuestOsConfigurationScenario.DeployNewCluster ||scenario == ProxmoxGuestOsConfigurationScenario.DownloadStandalone)
                        if ( !RenderWinVersionData()) 
                            return false;
                    
                    break;
                }
                case WizardType.UnattendedDeploy:
                {
                    var parameters = (UnattendedDeploy)Wizard.GetInstance().CommandParameters;
                    Cluster.GetInstance().WindowsVersion = parameters.WindowsVersion;
                    Cluster.GetInstance().WinType = parameters.WinType;
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Shows the version and edition page and stores the choice on the cluster singleton. It
        /// returns false if the page is cancelled.
        /// </summary>
        private bool RenderWinVersionData()
        {
            // As with the scenarios, each option id is the enum's integer value, so the selections
            // cast back directly.
            SelectWinOptionViewModel[] winVersions = new []
            {
                  new SelectWinOptionViewModel((int) KnownWindowsVersion.Server2025, KnownWindowsVersion.Server2025.GetDescription()),
                  new SelectWinOptionViewModel((int) KnownWindowsVersion.Server2022, KnownWindowsVersion.Server2022.GetDescription()),
                  new SelectWinOptionViewModel((int) KnownWindowsVersion.Server2019, KnownWindowsVersion.Server2019.GetDescription()),
                  new SelectWinOptionViewModel((int) KnownWindowsVersion.Server2016, KnownWindowsVersion.Server2016.GetDescription()),
            };

            SelectWinOptionViewModel[] osTypes = new[]
            {
                new SelectWinOptionViewModel((int) OperatingSystemType.Full, OperatingSystemType.Full.GetDescription()),
                new SelectWinOptionViewModel((int) OperatingSystemType.Core, OperatingSystemType.Core.GetDescription())

            };

            var viewModel = new SelectWinVersionViewModel(Properties.Resources.SelectWinVersionDisplayName, Properties.Resources.SelectWinVersionDescription, winVersions, osTypes);

            var result = WizardController.GetInstance().ShowPage(this,
                WizardPage.SelectWinVersionWindow, viewModel);

            // On cancel, neither WinType nor WindowsVersion is changed.
            if (!result.GetValueOrDefault(false))
                return false;


            // Choosing Server2016 with Core is accepted here. In the deploy path,
            // LoadSettingsForProxmoxGuestOsTemplate later logs an error and exits for that pair.
            Cluster.GetInstance().WinType = (OperatingSystemType)viewModel.SelectedOSType;
            Cluster.GetInstance().WindowsVersion = (KnownWindowsVersion)viewModel.SelectedOption;

            return true;
        }
    }
}
