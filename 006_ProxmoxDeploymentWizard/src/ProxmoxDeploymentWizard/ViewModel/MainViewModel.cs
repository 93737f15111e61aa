/*
 * Main window view model that wires menu and button commands, downloads the installation image and
 * plugin installer with progress reporting, and gates the deployment dialog on the download
 * results. DownloadInstallationFilesAsync runs the image download and then the plugin download
 * through DownloadFileAsync. DownloadFileAsync records any failure in the shared
 * _downloadException field before rethrowing it. Deploy later reads that field and
 * DownloadInProgress to decide whether to warn, retry, exit the process or open the deployment
 * window. The deploy button caption follows the cluster's DeploymentStateChanged event, and
 * loading an XML template hooks the cluster's LoadExpertPoolConfig prompt only while the load
 * runs.
 */
using EvveVex.SmartDeployment.Actions.GuestOs;
using EvveVex.SmartDeployment.Clients.Common.WpfHelper;
using EvveVex.SmartDeployment.Engine.Common;
using EvveVex.SmartDeployment.Engine.Model;
using EvveVex.SmartDeployment.Extensions.Downloader;
using DownloaderResources = EvveVex.SmartDeployment.Extensions.Properties.Resources;
using EvveVex.SmartDeployment.Templates.ProxmoxGuestOS.XmlTemplate;
using Microsoft.Win32;
using ProxmoxDeploymentWizard.Common;
using ProxmoxDeploymentWizard.Helper;
using ProxmoxDeploymentWizard.Model;
using ProxmoxDeploymentWizard.View;
using ProxmoxDeploymentWizard.ViewModel.Template;
using Resources = ProxmoxDeploymentWizard.Properties.Resources;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Settings = ProxmoxDeploymentWizard.Properties.Settings;

namespace ProxmoxDeploymentWizard.ViewModel
{
   public class MainViewModel : MainWindowViewModel
   {
      /// <summary>
      /// Supplied by the view and invoked by Exit and by Deploy once deployment is finished, so it
      /// must be set before either command runs.
      /// </summary>
      public System.Action CloseAction { get; set; }

      public IDialogService DialogService { get; set; }

      public IMessageBoxService MessageBoxService { get; set; }

      public RelayCommand OpenAboutCommand { get; set; }

      public RelayCommand ExitApplicationCommand { get; set; }

      public RelayCommand ConnectToProxmoxCommand { get; set; }

      public RelayCommand SaveXmlTemplateCommand { get; set; }

      public RelayAsyncCommand LoadXmlTemplateCommand { get; set; }

      public RelayCommand OpenHelpCommand { get; set; }

      public RelayAsyncCommand DeployCommand { get; set; }

      /// <summary>
      /// Holds the active downloader only while DownloadFileAsync runs and is reset to null
      /// afterwards, so Downloader is null between downloads.
      /// </summary>
      private IDownloadService _downloader;
      public IDownloadService Downloader => _downloader;

      public MainViewModel()
      {
         Initialize();
      }

      private void Initialize()
      {
         SetValues();

         OpenAboutCommand = new RelayCommand(OpenAbout);
         ExitApplicationCommand = new RelayCommand(ExitApplication);
         ConnectToProxmoxCommand = new RelayCommand(ConnectToProxmox);
         SaveXmlTemplateCommand = new RelayCommand(SaveXmlTemplate);
         LoadXmlTemplateCommand = new RelayAsyncCommand(LoadXmlTemplate);
         OpenHelpCommand = new RelayCommand(OpenHelp);
         DeployCommand = new RelayAsyncCommand(Deploy);

         // The handler is attached before the state assignment so that a change event raised by
         // that assignment already updates DeployButtonCaption.
         Cluster.GetInstance().DeploymentStateChanged += MainViewModel_DeploymentStateChanged;
         Cluster.GetInstance().DeploymentState = DeploymentStateEnum.FirstTry;
      }

      /// <summary>
      /// Maps each of the three handled deployment states to its button caption; the indexer in the
      /// handler throws KeyNotFoundException for any state not listed here.
      /// </summary>
      private static readonly Dictionary<DeploymentStateEnum, string> DeployStateCaptionMap = new Dictionary<DeploymentStateEnum, string>
      {
         { DeploymentStateEnum.FirstTry,   Resources.DeploymentStateButtonFirstTry   },
         { DeploymentStateEnum.InProgress, Resources.DeploymentStateButtonInProgress },
         { DeploymentStateEnum.Finished,   Resources.DeploymentStateButtonFinished   }
      };

      private void MainViewModel_DeploymentStateChanged(DeploymentStateEnum state)
      {
         DeployButtonCaption = DeployStateCaptionMap[state];
      }

      /// <summary>
      /// Writes the backing fields directly, so no change notifications fire during construction.
      /// </summary>
      private void SetValues()
      {
         _loggedInInfo = Resources.StatusReady;
         _downloadTitle = string.Empty;
         _downloadProgressValue = 0;
         _downloadInProgress = false;
      }

      private string _downloadTitle;
      public string DownloadTitle
      {
         get => _downloadTitle;
         set
         {
            _downloadTitle = value;
            RaisePropertyChanged(nameof(DownloadTitle));
         }
      }

      private double _downloadProgressValue;
      public double DownloadProgressValue
      {
         get => _downloadProgressValue;
         set
         {
            _downloadProgressValue = value;
            RaisePropertyChanged(nameof(DownloadProgressValue));
         }
      }

      private bool _downloadInProgress;
      public bool DownloadInProgress
      {
         get => _downloadInProgress;
         set
         {
            _downloadInProgress = value;
            RaisePropertyChanged(nameof(DownloadInProgress));
         }
      }

      private string _loggedInInfo;
      public string LoggedInInfo
      {
         get => _loggedInInfo;
         set
         {
            _loggedInInfo = value;
            RaisePropertyChanged(nameof(LoggedInInfo));
         }
      }

      private string _deployButtonCaption;
      public string DeployButtonCaption
      {
         get => _deployButtonCaption;
         set
         {
            _deployButtonCaption = value;
            RaisePropertyChanged(nameof(DeployButtonCaption));
         }
      }

      /// <summary>
      /// Runs the image download and then the plugin download, repeating both while an interactive
      /// user answers Yes to the retry prompt. DownloadInProgress stays true across every attempt,
      /// including while the prompt is open, and finally clears it even if an exception escapes. In
      /// non-interactive mode a failure is only logged and the method returns normally, leaving
      /// _downloadException set for Deploy to act on.
      /// </summary>
      public async Task DownloadInstallationFilesAsync()
      {
         DownloadInProgress = true;
         try
         {
            bool retry;
            do
            {
               // Reset on each pass so that only a new Yes answer repeats the loop.
               retry = false;

               try
               {
                  KnownWindowsVersion winVersion = Cluster.GetInstance().Configuration.WindowsVersion;
                  OperatingSystemType winType =  Cluster.GetInstance().WinType;

                  // If the image download throws, the plugin download is skipped for this pass; a
                  // retry restarts from the image, which DownloadFileAsync may then skip if it is
                  // already present.
                  await DownloadHvsanImageAsync(winVersion, winType);
                  await DownloadPluginInstallerAsync();
               }
               catch (Exception ex)
               {
                  // The inner exception message is appended when there is one; without one, only a
                  // trailing space is added.
                  string warning = string.Format(DownloaderResources.DownloaderFailed, Environment.NewLine, ex.Message + " " + ex.InnerException?.Message);

                  Log.Write(warning);

                  if (App.IsHumanInteractiveMode == true && MessageBoxService.Show(warning + Environment.NewLine + DownloaderResources.DownloaderRetry, DownloadTitle, MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
                  {
                     retry = true;
                  }
               }
            } while (retry);
         }
         finally
         {
            DownloadInProgress = false;
         }
      }

      private async Task DownloadHvsanInstallerAsync()
      {
      }

      private async Task DownloadHvsanComponentsAsync()
      {
      }

      private async Task DownloadPluginInstallerAsync()
      {
         await DownloadFileAsync(
            downloadRemotePath: DownloadManager.PluginInstallerUrl,
            downloadLocalPath: System.IO.Path.GetFullPath(Settings.Default.EvveVexPluginInstallerPath),
            caption: DownloaderResources.DownloaderPluginInstallerTitle
         );
      }

      /// <summary>
      /// Chooses the remote image and the local target from the Windows version and from whether
      /// the Core variant is wanted. For example, WindowsServer2022 with Core resolves to
      /// Hvsan2022CoreImageUrl and InstallationMediaCore2022, while the same version without Core
      /// resolves to Hvsan2022ImageUrl and InstallationMedia2022.
      /// </summary>
      private async Task DownloadHvsanImageAsync(KnownWindowsVersion isoVersion, OperatingSystemType winType)
      {
         string downloadRemotePath;
         string downloadLocalPath;

         switch (isoVersion)
         {
            case KnownWindowsVersion.WindowsServer2019:
               downloadRemotePath = winType == OperatingSystemType.Core ? DownloadManager.Hvsan2019CoreImageUrl : DownloadManager.Hvsan2019ImageUrl;
               downloadLocalPath  = winType == OperatingSystemType.Core ? Settings.Default.InstallationMediaCore2019 : Settings.Default.InstallationMedia2019;
               break;
            case KnownWindowsVersion.WindowsServer2022:
               downloadRemotePath = winType == OperatingSystemType.Core ? DownloadManager.Hvsan2022CoreImageUrl : DownloadManager.Hvsan2022ImageUrl;
               downloadLocalPath  = winType == OperatingSystemType.Core ? Settings.Default.InstallationMediaCore2022 : Settings.Default.InstallationMedia2022;
               break;
            case KnownWindowsVersion.WindowsServer2025:
               downloadRemotePath = winType == OperatingSystemType.Core ? DownloadManager.Hvsan2025CoreImageUrl : DownloadManager.Hvsan2025ImageUrl;
               downloadLocalPath  = winType == OperatingSystemType.Core ? Settings.Default.InstallationMediaCore2025 : Settings.Default.InstallationMedia2025;
               break;
            // Any other version falls back to the generic image and media path, but a Core request
            // for such a version logs an error and ends the process with exit code 1.
            default:
               if (winType == OperatingSystemType.Core)
               {
                  Log.LogError(Resources.Server2016NotSupported);
                  Environment.Exit(1);
               }

               downloadRemotePath = DownloadManager.HvsanImageUrl;
               downloadLocalPath  = Settings.Default.InstallationMedia;
               break;
         }

         await DownloadFileAsync(
            downloadRemotePath: downloadRemotePath,
            downloadLocalPath: System.IO.Path.GetFullPath(downloadLocalPath),
            caption: DownloaderResources.DownloaderSSYImageTitle
         );
      }

      /// <summary>
      /// Downloads one file with title and progress reporting, and rethrows any failure after
      /// storing it in _downloadException. A failure arrives either as an exception thrown inside
      /// the try or as an exception passed to the DownloadFileCompleted handler, which sets the
      /// same field. Both kinds are rethrown only after the handlers are detached and _downloader
      /// is cleared.
      /// </summary>
      private async Task DownloadFileAsync(string downloadRemotePath, string downloadLocalPath, string caption)
      {
         DownloadTitle         = $"{DownloaderResources.DownloaderVerifying} {caption}";
         DownloadProgressValue = 0;

         // Cleared at the start of every file, so a later successful download wipes out the
         // failure of an earlier attempt.
         _downloadException = null;

         bool isDownloaded = File.Exists(downloadLocalPath);

         // With this setting on and the file present, the method returns before any network call;
         // the title keeps the verifying text and progress stays at 0.
         if (Settings.Default.PreventDownloadIfLocalFileExists && isDownloaded)
         {
            return;
         }

         try
         {
            _downloader = DownloadManager.Create(downloadRemotePath, downloadLocalPath);

            _downloader.DownloadFileCompleted += DownloaderOnDownloadFileCompleted;
            _downloader.ProgressChanged       += DownloaderOnProgressChanged;

            if (await _downloader.IsNewFileAsync())
            {
               DownloadTitle = $"{DownloaderResources.DownloaderDownloading} {caption}";

               DriveInfo drive     = new DriveInfo(downloadLocalPath);
               long      driveSize = drive.TotalFreeSpace;

               long fileSize = await _downloader.GetFileSizeAsync();

               // Free space must exceed the remote size, and an equal amount counts as too little.
               // For example, 4 GB free against a 5 GB image throws here, and the outer retry loop
               // then reports it as a download failure.
               if (driveSize <= fileSize)
               {
                  throw new IOException(DownloaderResources.DownloaderFailedNotEnoughSpace);
               }

               Log.Write($"Start download {downloadRemotePath} to {downloadLocalPath}.");
               await _downloader.DownloadFileAsync();
            }
            else
            {
               // Reports 100 so the progress bar shows completion when nothing needs downloading.
               DownloaderOnProgressChanged(new DownloadProgress { Progress = 100 });
            }
         }
         catch (Exception ex)
         {
            _downloadException = ex;
         }
         finally
         {
            // Detaching here keeps handlers from piling up on the downloaders created for later
            // files.
            if (_downloader != null)
            {
               _downloader.DownloadFileCompleted -= DownloaderOnDownloadFileCompleted;
               _downloader.ProgressChanged       -= DownloaderOnProgressChanged;
               _downloader = null;
            }
         }

         if (_downloadException != null)
         {
            throw _downloadException;
         }
      }

      private void DownloaderOnProgressChanged(DownloadProgress downloadProgress)
      {
         DownloadProgressValue = downloadProgress.Progress;
      }

      /// <summary>
      /// Logs the completion; a non-null exception is stored so that DownloadFileAsync rethrows it
      /// after its finally block, even when the awaited download returned normally.
      /// </summary>
      private void DownloaderOnDownloadFileCompleted(Exception exception)
      {
         string message = "Download is completed";

         if (exception != null)
         {
            message += $" with exception {exception}";
            _downloadException = exception;
         }

         Log.Write(message);
      }

      /// <summary>
      /// Closes the window when deployment is already finished. Otherwise it refuses to start while
      /// a download runs. After an earlier download failure it either offers a retry (default UI)
      /// or logs the error and exits with code 1. Only when none of these applies does it open the
      /// deployment window, and finally clears DeployInProgress on every path.
      /// </summary>
      private async Task Deploy(object obj)
      {
         if (Cluster.GetInstance().DeploymentState == DeploymentStateEnum.Finished)
         {
            CloseAction();
            return;
         }

         DeployInProgress = true;
         LoadEnabled = false;
         try
         {
            if (DownloadInProgress)
            {
               MessageBoxService.Show(DownloaderResources.DownloaderWaitComplete, DownloadTitle, MessageBoxButton.OK, MessageBoxImage.Information);
               LoadEnabled = true;
               return;
            }

            if (_downloadException != null)
            {
               if (Wizard.GetInstance().WizardType == WizardType.DefaultUI)
               {
                  string warning = string.Format(DownloaderResources.DownloaderFailed, Environment.NewLine, _downloadException.Message + " " + _downloadException.InnerException?.Message);
                  if (MessageBoxService.Show(warning + Environment.NewLine + DownloaderResources.DownloaderRetry, DownloadTitle, MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
                  {
                     await DownloadInstallationFilesAsync();
                  }
                  // After a retry, or after No, the method returns without opening the deployment
                  // window, so Deploy has to be invoked again.
                  return;
               }
               else
               {
                  Log.LogError(string.Format(DownloaderResources.DownloaderFailed, Environment.NewLine, _downloadException.Message + " " + _downloadException.InnerException?.Message));
                  Environment.Exit(1);
               }
            }
            await DialogService.ShowDialogAsync(WizardPage.DeploymentWindow);
         }
         finally
         {
            DeployInProgress = false;
         }
      }

      /// <summary>
      /// Opens the help page through the shell; any failure to start it shows a warning instead of
      /// propagating.
      /// </summary>
      private void OpenHelp(object obj)
      {
         try
         {
            Process.Start(new ProcessStartInfo(@"http://www.vendor.example/SSV-WebHelp/Welcome.htm") { UseShellExecute = true });
         }
         catch
         {
            MessageBoxService.Show(Resources.OpenHelpWarning, Resources.MainDisplayName, MessageBoxButton.OK, MessageBoxImage.Warning);
         }
      }

      private Exception _downloadException;

      private void ExitApplication(object obj)
      {
         CloseAction();
      }

      /// <summary>
      /// Being async void, it returns to the command at the first await, and no caller can catch
      /// exceptions from InitializeProxmoxConnection. The cluster and wizard controller singletons
      /// are reset first so that the new connection starts from fresh instances.
      /// </summary>
      private async void ConnectToProxmox(object obj)
      {
         MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
         if (mainWindow == null)
         {   // should never happen
            return;
         }

         Cluster.ResetInstance();
         WizardController.ResetInstance();

         await mainWindow.InitializeProxmoxConnection();
      }

      /// <summary>
      /// Saves the current cluster configuration to a chosen XML file, and cancelling the dialog
      /// does nothing. The extended pool section is included only when AutoCreatePool is on and the
      /// user answers Yes. Any exception from the save is shown together with the file name rather
      /// than rethrown.
      /// </summary>
      private void SaveXmlTemplate(object obj)
      {
         SaveFileDialog saveFileDialog = new SaveFileDialog { AddExtension = true, CheckPathExists = true, DefaultExt = ".xml", Filter = "XML Template|*.xml" };
         try
         {
            if (saveFileDialog.ShowDialog() == true)
            {
               bool poolConfigOption = false;
               if (Cluster.GetInstance().Configuration.AutoCreatePool)
               {
                  poolConfigOption = MessageBoxService.Show(string.Format(Resources.SaveExpertPoolConfigUserInput, saveFileDialog.FileName), Resources.CaptionSave, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
               }
               Cluster.GetInstance().Configuration.SaveToXmlTemplate(path: saveFileDialog.FileName, saveExtendedPoolSection: poolConfigOption);
               MessageBoxService.Show(string.Format(Resources.ConfigurationSavedMessageFormat, saveFileDialog.FileName), Resources.ConfigurationSavedTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            }
         }
         catch (Exception ex)
         {
            MessageBoxService.Show(string.Format(Resources.ConfigurationSaveErrorMessageFormat, saveFileDialog.FileName, ex.Message), Resources.CaptionError, MessageBoxButton.OK, MessageBoxImage.Error);
         }
      }

      /// <summary>
      /// Loads a chosen XML file into the cluster configuration, then refreshes the pool section,
      /// reapplies and validates the configuration sections, and confirms. Any failure, including
      /// one from the refresh steps after loading, is shown in an error box.
      /// </summary>
      private async Task LoadXmlTemplate(object obj)
      {
         OpenFileDialog openFileDialog = new OpenFileDialog { AddExtension = true, CheckFileExists = true, CheckPathExists = true, DefaultExt = ".xml", Filter = "XML Template|*.xml", Multiselect = false };
         try
         {
            if (openFileDialog.ShowDialog() == true)
            {
               // The pool-config prompt handler is attached only for this load and removed in
               // finally, so repeated loads do not stack handlers.
               Cluster.GetInstance().LoadExpertPoolConfig += LoadXml_ExpertPoolConfig;
               try
               {
                  await Cluster.GetInstance().LoadXmlConfiguration(openFileDialog.FileName);
                  (Application.Current.MainWindow as MainWindow).TogglePoolSection();
                  ConfigurationSectionViewModel.SetParametersSections();
                  ConfigurationSectionViewModel.ValidateSections();
                  MessageBoxService.Show(string.Format(Resources.ConfigurationLoadedMessageFormat, openFileDialog.FileName), Resources.ConfigurationLoadedTitle, MessageBoxButton.OK, MessageBoxImage.Information);
               }
               finally
               {
                  Cluster.GetInstance().LoadExpertPoolConfig -= LoadXml_ExpertPoolConfig;
               }
            }
         }
         catch (Exception exc)
         {
            MessageBox.Show(string.Format(Resources.ConfigurationLoadValidationError, openFileDialog.FileName, Environment.NewLine + exc.Message), Resources.MainMenuHeaderXmlTemplate, MessageBoxButton.OK, MessageBoxImage.Error);
         }
      }

      /// <summary>
      /// Answers the cluster's pool-config question and returns true only on Yes. In the default UI
      /// the prompt text comes from resources; otherwise the box shows an empty message under the
      /// action's caption.
      /// </summary>
      private bool LoadXml_ExpertPoolConfig(OperationAction action)
      {
         return MessageBoxService.Show((Wizard.GetInstance().WizardType == WizardType.DefaultUI ? Resources.LoadExpertPoolConfigUserInput : string.Empty) ?? string.Empty, action.Caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
      }

      private void OpenAbout(object obj)
      {
         DialogService.ShowDialog(WizardPage.AboutWindow);
      }
   }
}
