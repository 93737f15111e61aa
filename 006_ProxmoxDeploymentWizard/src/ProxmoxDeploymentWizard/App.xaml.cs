using System;
using System.IO;
using System.Reflection;
using System.Windows;
using EvveVex.Integrations.Common.Core;
using EvveVex.SmartDeployment.Engine.Common;
using EvveVex.SmartDeployment.Extensions.Downloader;
using ProxmoxDeploymentWizard.Model;
using Log = EvveVex.SmartDeployment.Engine.Common.Log;
using ProxmoxDeploymentWizard.Properties;

namespace ProxmoxDeploymentWizard
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Gets a value indicating whether the wizard run in human-interactive mode (user selects options using GUI) or not (unattended).
        /// </summary>
        /// <value>
        /// Returns <c>true</c> if the wizard runs within human-interactive mode; otherwise, <c>false</c>.
        /// </value>
        public static bool IsHumanInteractiveMode { get; private set; } = true;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            DownloadManager.AzureBaseUrl = Settings.Default.AzureBaseUrl;
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                // Relative paths used after this point resolve against the executable's folder,
                // not the directory the process was launched from.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(assembly.Location));
                Log.Write($"Application started, version {assembly.GetName().Version}");
                // The parsed arguments decide the mode; a true result keeps the GUI path and false
                // runs unattended.
                IsHumanInteractiveMode = Wizard.GetInstance().ParseArguments(e.Args);
                if (IsHumanInteractiveMode)
                {
                    // Console logging is switched off before the console is detached, so no later
                    // log write targets a console that is gone.
                    Log.UseConsole = false;
                    SystemCore.FreeConsole();
                }
                // Built inside the try so a failure while constructing or starting the engine is
                // logged and ends the process.
                WizardController.GetInstance(); // initialize the wizard controller
            }
            catch (Exception ex)
            {
                // Trimming then appending leaves exactly one trailing period, e.g. "Timeout." and
                // "Timeout" both become "Timeout.".
                var errorMessage = string.Format(ProxmoxDeploymentWizard.Properties.Resources.AppControllerInitializationFailed, ex.Message.TrimEnd('.') + ".");
                Log.Write(errorMessage);
                // Only the default UI wizard type shows a message box; other wizard types only log
                // the error.
                if (Wizard.GetInstance().WizardType == WizardType.DefaultUI)
                    MessageBox.Show(errorMessage, ProxmoxDeploymentWizard.Properties.Resources.MainDisplayName, MessageBoxButton.OK,
                        MessageBoxImage.Error);
                Environment.Exit(-1);
            }
        }
    }
}
