/*
 * Builds a map of files to fetch: a plugin installer plus installation images chosen either from
 * the unattended-download parameters or from the cluster's Windows version and edition. It then
 * downloads the ones the remote side reports as new, one after another, and publishes per-file and
 * overall progress through bound properties. The constructor fills _allKnownFiles once.
 * DownloadFilesAsync is the entry point: each attempt calls CalculateAsync to check storage, free
 * space and sizes and to build _filesToDownload, then calls DownloadFileAsync for each entry. The
 * byte counters are shared by CalculateAsync, DownloadFileAsync and the progress handler. A failed
 * attempt is retried after the user agrees, or up to a retry count in unattended mode; otherwise
 * the process exits.
 */
using EvveVex.SmartDeployment.Actions.GuestOs;
using EvveVex.SmartDeployment.Clients.Common.WpfHelper;
using EvveVex.SmartDeployment.Engine.Common;
using EvveVex.SmartDeployment.Extensions;
using EvveVex.SmartDeployment.Extensions.Downloader;
using ProxmoxDeploymentWizard.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ProxmoxDeploymentWizard.Properties;
using ProxmoxDeploymentWizard.Helper;
using ExtensionResources = EvveVex.SmartDeployment.Extensions.Properties.Resources;

namespace ProxmoxDeploymentWizard.ViewModel
{
    /// <summary>
    /// View model for downloading the installation files.
    /// </summary>
    public class DownloadViewModel : BindableBase
    {
        #region Fields
        /// <summary>
        /// Backing field for DownloadInProgress; true only while an attempt in DownloadFilesAsync
        /// is running.
        /// </summary>
        private bool _downloadInProgress;
        private string _cancelButtonCaption;
        private string _currentProgressTitle;
        private string _currentProgressTitleInfo;
        private double _currentProgressValue;
        private string _totalProgressTitle;
        private string _totalProgressTitleInfo;
        private double _totalProgressValue;
        /// <summary>
        /// Bytes of files already finished in the current attempt; the progress handler adds the
        /// in-flight file's bytes to this. CalculateAsync resets it to zero.
        /// </summary>
        private long _totalBytesReceived;
        /// <summary>
        /// Sum of the sizes of the files CalculateAsync selected; the denominator for overall
        /// progress.
        /// </summary>
        private long _totalBytesToReceive;
        /// <summary>
        /// Keyed by remote URL; Item1 is the full local path and Item2 the caption shown while
        /// downloading. Because the key is the URL, adding the same URL twice throws.
        /// </summary>
        private Dictionary<string, Tuple<string, string>> _allKnownFiles;
        /// <summary>
        /// The subset of _allKnownFiles reported as new, rebuilt by CalculateAsync on every
        /// attempt.
        /// </summary>
        private Dictionary<string, Tuple<string, string>> _filesToDownload;
        /// <summary>
        /// Error for the file in flight, set either by the catch in DownloadFileAsync or by the
        /// completed event, and rethrown once the handlers are detached.
        /// </summary>
        private Exception _downloadException;
        /// <summary>
        /// Downloader of the file in flight; null between files.
        /// </summary>
        private IDownloadService _downloader;
        #endregion Fields

        #region Constructors
        public DownloadViewModel()
        {
            // The file map is fixed here, so parameters or cluster settings must be in place
            // before the view model is created.
            Initialize();
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Invoked at the end of DownloadFilesAsync; it has to be set before then, because it is
        /// called without a null check.
        /// </summary>
        public Action CloseAction { get; set; }

        /// <summary>
        /// Used only on the default-UI failure path, to ask whether to retry.
        /// </summary>
        public IMessageBoxService MessageBoxService { get; set; }

        public IDownloadService Downloader
        {
            // Returns null whenever no file is being downloaded.
            get { return _downloader; }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            // SetValues writes the backing fields directly, so no change notifications are raised
            // during construction.
            SetValues();

            _totalBytesReceived = 0;
            _totalBytesToReceive = 0;

            // The plugin installer is always included. Path.GetFullPath resolves a relative
            // setting against the current working directory.
            _allKnownFiles = new Dictionary<string, Tuple<string, string>>
            {
                 { DownloadManager.PluginInstallerUrl, new Tuple<string, string>(Path.GetFullPath(Settings.Default.EvveVexPluginInstallerPath), ExtensionResources.DownloaderPluginInstallerTitle) }
            };

            // In unattended mode the value All expands both axes. Example: WindowsType All with
            // WindowsVersion All gives the installer, four full images and three core images,
            // eight entries in total.
            if (Wizard.GetInstance().WizardType == WizardType.UnattendedDownload)
            {
                // Assumes CommandParameters is an UnattendedDownload in this wizard mode; any
                // other type throws InvalidCastException.
                UnattendedDownload parameters = (UnattendedDownload)Wizard.GetInstance().CommandParameters;
                if (parameters.WindowsType == WinType.Full || parameters.WindowsType == WinType.All)
                {
                    if (parameters.WindowsVersion == WinVersion.Server2016 || parameters.WindowsVersion == WinVersion.All)
                    {
                        _allKnownFiles.Add(DownloadManager.HvsanImageUrl, new Tuple<string, string>(Path.GetFullPath(Settings.Default.InstallationMedia), ExtensionResources.DownloaderSSYImageTitle));
                    }

                    if (parameters.WindowsVersion == WinVersion.Server2019 || parameters.WindowsVersion == WinVersion.All)
                    {
                        _allKnownFiles.Add(DownloadManager.Hvsan2019ImageUrl, new Tuple<string, string>(Path.GetFullPath(Settings.Default.InstallationMedia2019), ExtensionResources.DownloaderSSYImageTitle));
                    }

                    if (parameters.WindowsVersion == WinVersion.Server2022 || parameters.WindowsVersion == WinVersion.All)
                    {
                        _allKnownFiles.Add(DownloadManager.Hvsan2022ImageUrl, new Tuple<string, string>(Path.GetFullPath(Settings.Default.InstallationMedia2022), ExtensionResources.DownloaderSSYImageTitle));
                    }

                    if (parameters.WindowsVersion == WinVersion.Server2025 || parameters.WindowsVersion == WinVersion.All)
                    {
                        _allKnownFiles.Add(DownloadManager.Hvsan2025ImageUrl, new Tuple<string, string>(Path.GetFullPath(Settings.Default.InstallationMedia2025), ExtensionResources.DownloaderSSYImageTitle));
                    }

                }

                if (parameters.WindowsType == WinType.Core || parameters.WindowsType == WinType.All)
                {
                    // The list has no core image for Server2016. Because this test also requires
                    // type Core, type All with Server2016 gets only the full 2016 image, while
                    // Core with Server2016 logs an error and ends the process with exit code 1.
                    if (parameters.WindowsVersion == WinVersion.Server2016 && parameters.WindowsType == WinType.Core)
                    {
                        Log.LogError(Properties.Resources.Server2016NotSupported);
                        Environment.Exit(1);
                    }

                    if (parameters.WindowsVersion == WinVersion.Server2019 || parameters.WindowsVersion == WinVersion.All)
                    {
                        _allKnownFiles.Add(DownloadManager.Hvsan2019CoreImageUrl, new Tuple<string, string>(Path.GetFullPath(Settings.Default.InstallationMediaCore2019), ExtensionResources.DownloaderSSYImageTitle));
                    }

                    if (parameters.WindowsVersion == WinVersion.Server2022 || parameters.WindowsVersion == WinVersion.All)
                    {
                        _allKnownFiles.Add(DownloadManager.Hvsan2022CoreImageUrl, new Tuple<string, string>(Path.GetFullPath(Settings.Default.InstallationMediaCore2022), ExtensionResources.DownloaderSSYImageTitle));
                    }

                    if (parameters.WindowsVersion == WinVersion.Server2025 || parameters.WindowsVersion == WinVersion.All)
                    {
                        _allKnownFiles.Add(DownloadManager.Hvsan2025CoreImageUrl, new Tuple<string, string>(Path.GetFullPath(Settings.Default.InstallationMediaCore2025), ExtensionResources.DownloaderSSYImageTitle));
                    }
                }
            }
            else
            {
                // Outside unattended download, exactly one image is added, chosen by the cluster's
                // version and edition.
                OperatingSystemType osType = Cluster.GetInstance().WinType;
                string url;
                string file;
                switch (Cluster.GetInstance().WindowsVersion)
                {
                    case KnownWindowsVersion.Server2019:
                        url = osType == OperatingSystemType.WindowsCore ? DownloadManager.Hvsan2019CoreImageUrl : DownloadManager.Hvsan2019ImageUrl;
                        file = osType == OperatingSystemType.WindowsCore ? Settings.Default.InstallationMediaCore2019 : Settings.Default.InstallationMedia2019;
                        break;
                    case KnownWindowsVersion.Server2022:
                        url = osType == OperatingSystemType.WindowsCore ? DownloadManager.Hvsan2022CoreImageUrl : DownloadManager.Hvsan2022ImageUrl;
                        file = osType == OperatingSystemType.WindowsCore ? Settings.Default.InstallationMediaCore2022 : Settings.Default.InstallationMedia2022;
                        break;
               case KnownWindowsVersion.Server2025:
                    url = osType == OperatingSystemType.WindowsCore ? DownloadManager.Hvsan2025CoreImageUrl : DownloadManager.Hvsan2025ImageUrl;
                    file = osType == OperatingSystemType.WindowsCore ? Settings.Default.InstallationMediaCore2025 : Settings.Default.InstallationMedia2025;
                    break;
                    // Covers every version other than 2019, 2022 and 2025. A core edition exits
                    // the process; otherwise the full-image URL and path that the unattended
                    // branch uses for Server2016 are chosen.
                    default:
                        if (osType == OperatingSystemType.WindowsCore)
                        {
                            Log.LogError(Properties.Resources.Server2016NotSupported);
                            Environment.Exit(1);
                        }
                        url = DownloadManager.HvsanImageUrl;
                        file = Settings.Default.InstallationMedia;
                        break;
                }

                // Every branch above either assigns url and file or ends the process, so the Add
                // always has values to use.
                _allKnownFiles.Add(url, new Tuple<string, string>(Path.GetFullPath(file), ExtensionResources.DownloaderSSYImageTitle));
            }
        }

        /// <summary>
        /// Sets the values.
        /// </summary>
        private void SetValues()
        {
            _cancelButtonCaption = Properties.Resources.OptionCancel;
            _currentProgressTitle = string.Empty;
            _currentProgressTitleInfo = string.Empty;
            _currentProgressValue = 0;
            _totalProgressTitle = string.Empty;
            _totalProgressTitleInfo = string.Empty;
            _totalProgressValue = 0;
            // The view starts idle, with empty titles and zero progress.
            _downloadInProgress = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [download in progress].
        /// </summary>
        /// <value>
        /// <c>true</c> if [download in progress]; otherwise, <c>false</c>.
        /// </value>
        public bool DownloadInProgress
        {
            get
            {
                return _downloadInProgress;
            }

            set
            {
                _downloadInProgress = value;
                // Raises the change notification even when the value is unchanged.
                RaisePropertyChanged("DownloadInProgress");
            }
        }
        /// <summary>
        /// Gets or sets the cancel button caption.
        /// </summary>
        /// <value>
        /// The cancel button caption.
        /// </value>
        public string CancelButtonCaption
        {
            get { return _cancelButtonCaption; }
            set
            {
                _cancelButtonCaption = value;
                RaisePropertyChanged("CancelButtonCaption");
            }
        }
        /// <summary>
        /// Gets or sets the current progress title.
        /// </summary>
        /// <value>
        /// The current progress title.
        /// </value>
        public string CurrentProgressTitle
        {
            get { return _currentProgressTitle; }
            set
            {
                _currentProgressTitle = value;
                RaisePropertyChanged("CurrentProgressTitle");
            }
        }

        /// <summary>
        /// Gets or sets the current progress title information.
        /// </summary>
        /// <value>
        /// The current progress title information.
        /// </value>
        public string CurrentProgressTitleInfo
        {
            get { return _currentProgressTitleInfo; }
            set
            {
                _currentProgressTitleInfo = value;
                RaisePropertyChanged("CurrentProgressTitleInfo");
            }
        }
        /// <summary>
        /// Gets or sets the current progress value.
        /// </summary>
        /// <value>
        /// The current progress value.
        /// </value>
        public double CurrentProgressValue
        {
            get { return _currentProgressValue; }
            set
            {
                _currentProgressValue = value;
                // Percentage of the file in flight, on a 0 to 100 scale.
                RaisePropertyChanged("CurrentProgressValue");
            }
        }
        /// <summary>
        /// Gets or sets the total progress title.
        /// </summary>
        /// <value>
        /// The total progress title.
        /// </value>
        public string TotalProgressTitle
        {
            get { return _totalProgressTitle; }
            set
            {
                _totalProgressTitle = value;
                RaisePropertyChanged("TotalProgressTitle");
            }
        }
        /// <summary>
        /// Gets or sets the total progress title information.
        /// </summary>
        /// <value>
        /// The total progress title information.
        /// </value>
        public string TotalProgressTitleInfo
        {
            get { return _totalProgressTitleInfo; }
            set
            {
                _totalProgressTitleInfo = value;
                RaisePropertyChanged("TotalProgressTitleInfo");
            }
        }
        /// <summary>
        /// Gets or sets the total progress value.
        /// </summary>
        /// <value>
        /// The total progress value.
        /// </value>
        public double TotalProgressValue
        {
            get { return _totalProgressValue; }
            set
            {
                _totalProgressValue = value;
                // Percentage of all selected bytes, on a 0 to 100 scale.
                RaisePropertyChanged("TotalProgressValue");
            }
        }

        /// <summary>
        /// Performs a calculation for download.
        /// </summary>
        /// <returns></returns>
        private async Task CalculateAsync()
        {
            // Reset so that a retried attempt starts its totals from zero.
            _totalBytesReceived = 0;
            _totalBytesToReceive = 0;

            CurrentProgressTitle = Properties.Resources.DownloadCalculateTitle;
            CurrentProgressTitleInfo = string.Empty;
            CurrentProgressValue = 0;
            TotalProgressTitle = Properties.Resources.DownloadCalculateTitle;
            TotalProgressTitleInfo = string.Empty;
            TotalProgressValue = 0;

            // A failed storage check throws; the message reaches the retry logic in
            // DownloadFilesAsync.
            bool isConnected = await DownloadManager.CheckForStorageConnectionAsync();
            if (!isConnected)
            {
                throw new Exception(ExtensionResources.DownloaderRemoteStorageUnavailable);
            }

            _filesToDownload = new Dictionary<string, Tuple<string, string>>();

            // Free space is read once per drive and then reduced by each planned file, so files on
            // the same drive are checked against their combined size. Example: 10 GB free, with
            // files of 6 GB and 5 GB; the first leaves 4 GB, and the second then fails.
            Dictionary<string, long> drives = new Dictionary<string, long>();

            foreach (KeyValuePair<string, Tuple<string, string>> keyPair in _allKnownFiles)
            {

                // A separate downloader used only to ask whether the file is new and how large it
                // is; the actual download creates another one.
                IDownloadService downloader = DownloadManager.Create(keyPair.Key, keyPair.Value.Item1);
                // Files not reported as new are skipped completely: they are not sized, counted or
                // downloaded.
                if (await downloader.IsNewFileAsync())
                {
                    DriveInfo driveInfo = new DriveInfo(keyPair.Value.Item1);
                    if (!drives.ContainsKey(driveInfo.Name))
                    {
                        drives.Add(driveInfo.Name, driveInfo.TotalFreeSpace);
                    }

                    long driveSize = drives[driveInfo.Name];

                    long fileSize = await downloader.GetFileSizeAsync();

                    // The check is strict, so a file exactly as large as the remaining free space
                    // also fails.
                    if (driveSize <= fileSize)
                    {
                        throw new IOException(ExtensionResources.DownloaderFailedNotEnoughSpace);
                    }

                    // Reserve this file's size so that later files on the same drive see less
                    // space.
                    drives[driveInfo.Name] -= fileSize;

                    _totalBytesToReceive += fileSize;
                    _filesToDownload.Add(keyPair.Key, keyPair.Value);
                }
            }
        }

        /// <summary>
        /// Converts to number of bytes to MB string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private string ConvertToMbStr(long value)
        {
            // Uses binary megabytes. Example: 5,242,880 bytes gives "5.00 MB"; N2 formats with the
            // current culture's separators.
            double mbValue = value / (1024.0 * 1024);
            return $"{mbValue:N2} MB";
        }

        /// <summary>
        /// Downloads the file asynchronous.
        /// </summary>
        /// <param name="downloadRemotePath">The download remote path.</param>
        /// <param name="downloadLocalPath">The download local path.</param>
        /// <param name="caption">The caption.</param>
        /// <returns></returns>
        private async Task DownloadFileAsync(string downloadRemotePath, string downloadLocalPath, string caption)
        {
            CurrentProgressTitle = ExtensionResources.DownloaderDownloading + " " + caption;
            // Cleared so that an error from the previous file cannot fail this one.
            _downloadException = null;

            CurrentProgressValue = 0;
            // Shows the bytes still outstanding across all files before this file starts.
            TotalProgressTitleInfo = ConvertToMbStr(_totalBytesToReceive - _totalBytesReceived);
            long remoteFileSize = 0;

            try
            {
                _downloader = DownloadManager.Create(downloadRemotePath, downloadLocalPath);
                // Attached before the download starts and detached in finally, so a finished
                // downloader stops updating this view model.
                _downloader.DownloadFileCompleted += DownloaderOnDownloadFileCompleted;
                _downloader.ProgressChanged += DownloaderOnProgressChanged;

                // If this throws, remoteFileSize stays 0 and the error is kept for rethrowing.
                remoteFileSize = await _downloader.GetFileSizeAsync();
                Log.Write("Start download " + downloadRemotePath + " to " + downloadLocalPath + ".");

#pragma warning disable ConfigureAwaitChecker
                // Errors thrown here and errors reported through the completed event both end up
                // in _downloadException.
                await _downloader.DownloadFileAsync();
#pragma warning restore ConfigureAwaitChecker
            }
            catch (Exception exception)
            {
                _downloadException = exception;
            }
            finally
            {
                if (_downloader != null)
                {
                    _downloader.DownloadFileCompleted -= DownloaderOnDownloadFileCompleted;
                    _downloader.ProgressChanged -= DownloaderOnProgressChanged;
                    _downloader = null;
                }
            }

            if (_downloadException != null)
            {
                // Rethrown only after finally has detached the handlers and cleared _downloader.
                throw _downloadException;
            }
            else
            {
                // For hiding progress bar fast In Case progress doesn't set correctly at 100% is Cancelled
                DownloaderOnProgressChanged(new DownloadProgress()
                {
                    Progress = 100,
                    BytesReceived = remoteFileSize,
                    TotalBytesToReceive = remoteFileSize
                });

                // Added after the forced 100% report, which used the old total plus
                // remoteFileSize. Example: 400 MB total, 100 MB done before, file of 300 MB; the
                // report shows 100% and 0 MB left, and the counter then becomes 400 MB.
                _totalBytesReceived += remoteFileSize;
            }
        }

        /// <summary>
        /// Event handler to change downloader progress.
        /// </summary>
        /// <param name="downloadProgress">The download progress.</param>
        private void DownloaderOnProgressChanged(DownloadProgress downloadProgress)
        {
            // Progress is passed straight to the bar, so it is expected on a 0 to 100 scale.
            CurrentProgressValue = downloadProgress.Progress;
            CurrentProgressTitleInfo = string.Format(Properties.Resources.DownloadCurrentProgressInfo,
                                        ConvertToMbStr(downloadProgress.BytesReceived),
                                        ConvertToMbStr(downloadProgress.TotalBytesToReceive));

            // Overall percentage is finished bytes plus this file's bytes, divided by the total.
            // Example: 100 MB finished, 50 MB of the current file, 400 MB total gives 37.5.
            double progressInbytes = (100.0 * (_totalBytesReceived + downloadProgress.BytesReceived)) / _totalBytesToReceive;
            TotalProgressValue = progressInbytes;
            // Remaining MB is the total minus finished bytes minus this file's received bytes.
            TotalProgressTitleInfo = ConvertToMbStr(_totalBytesToReceive - (_totalBytesReceived + downloadProgress.BytesReceived)) ?? "";
        }

        /// <summary>
        /// Logs completion; an exception is stored so that DownloadFileAsync rethrows it after its
        /// await returns.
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
        /// Async method that downloads files.
        /// </summary>
        /// <returns></returns>
        public async Task DownloadFilesAsync()
        {
            bool passed = false;
            // Read only in the non-default-UI retry branch, where it supplies RetryCount.
            UnattendedDownload parameters = (UnattendedDownload)Wizard.GetInstance().CommandParameters;
            int tries = 0;
            bool retry;
            do
            {
                tries++;
                // Set at the start of every attempt and cleared in finally, including when the
                // attempt fails.
                DownloadInProgress = true;
                retry = false;
                try
                {
                    // Each attempt recalculates from scratch, so files finished by a failed
                    // attempt are skipped on retry whenever IsNewFileAsync no longer reports them
                    // as new.
                    await CalculateAsync();
#pragma warning disable ConfigureAwaitChecker
                    int completedFiles = 0;
                    TotalProgressValue = 0;
                    // Formatted with the finished count and the total count, starting from zero
                    // finished.
                    TotalProgressTitle = string.Format(Properties.Resources.DownloadTotalProgressTitle,
                                                completedFiles, _filesToDownload.Count);

                    foreach (KeyValuePair<string, Tuple<string, string>> keyPair in _filesToDownload)
                    {
                        await DownloadFileAsync(keyPair.Key, keyPair.Value.Item1, keyPair.Value.Item2);
                        completedFiles++;
                        TotalProgressTitle = string.Format(Properties.Resources.DownloadTotalProgressTitle,
                                                    completedFiles, _filesToDownload.Count);
                    }

                    // Also reached when no file needed downloading: the loop is skipped and the
                    // view shows completion at once.
                    CurrentProgressValue = 100;
                    CurrentProgressTitle = Properties.Resources.DownloadCompletedTitle;
                    CurrentProgressTitleInfo = string.Empty;
                    TotalProgressValue = 100;
                    TotalProgressTitleInfo = "0 MB";

                    // On success the cancel button is relabelled so the user can close the
                    // finished wizard.
                    CancelButtonCaption = Properties.Resources.OptionFinish;
                    passed = true;
#pragma warning restore ConfigureAwaitChecker
                }
                catch (Exception e)
                {
                    // If there is no inner exception, the message ends with a trailing space.
                    string message = string.Format(ExtensionResources.DownloaderFailed, Environment.NewLine, e.Message + " " + e.InnerException?.Message);
                    Log.Write(message);
                    // In the default UI the user decides: Yes sets retry. The continue jumps to
                    // the loop condition after finally runs, skipping the unattended branches.
                    if (Wizard.GetInstance().WizardType == WizardType.DefaultUI)
                    {
                        if (MessageBoxService.Show(message + Environment.NewLine + ExtensionResources.DownloaderRetry, Properties.Resources.CaptionError,
                            System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Error) == System.Windows.MessageBoxResult.Yes)
                        {
                            retry = true;
                        }
                        continue;
                    }
                    else if (tries < parameters.RetryCount + 1 || parameters.RetryCount < 0)
                    {
                        retry = true;
                    }
                    else
                    {
                        Log.LogError(message);
                        Environment.Exit(1);
                    }

                }
                finally
                {
                    // Runs on success, on failure and on the continue path.
                    DownloadInProgress = false;
                }
            } while (retry == true);

            // Unattended runs always close here. The default UI closes only when no attempt
            // passed, meaning the user declined a retry; after success it stays open with the
            // Finish caption.
            if (Wizard.GetInstance().WizardType != WizardType.DefaultUI || !passed)
            {
                CloseAction();
            }
        }
        #endregion Methods
    }
}
