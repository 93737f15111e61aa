/*
 * Base view model that turns a few raw flags into the enable states the main window binds to. Each
 * Enabled getter combines its own flag with the shared busy flags and with UiEnabled, so each
 * setter raises change notifications for the properties whose results it can alter. UiEnabled is
 * false whenever a deployment is running or the app is not in human interactive mode.
 */
using EvveVex.SmartDeployment.Clients.Common.WpfHelper;
using ProxmoxDeploymentWizard.Common;

namespace ProxmoxDeploymentWizard.ViewModel
{
   public  class MainWindowViewModel : BindableBase
   {
      public bool UiEnabled
      {
         get { return _uiEnabled && !_deployInProgress && App.IsHumanInteractiveMode; }
         set
         {
            _uiEnabled = value;
            RaisePropertyChanged("UiEnabled");
            RaisePropertyChanged("LoadEnabled");
            RaisePropertyChanged("SaveEnabled");
            RaisePropertyChanged("DeployEnabled");
         }
      }

      public bool LoadEnabled
      {
         // Example: with _loadEnabled true and no connection in progress, a running deployment
         // still makes this false.
         get { return _loadEnabled && !_isConnectionInProgress && !_deployInProgress && UiEnabled; }
         set
         {
            _loadEnabled = value;
            RaisePropertyChanged("LoadEnabled");
         }
      }

      public bool SaveEnabled
      {
         get { return _saveEnabled && !_isConnectionInProgress && UiEnabled; }
         set
         {
            _saveEnabled = value;
            RaisePropertyChanged("SaveEnabled");
         }
      }

      public bool DeployEnabled
      {
         get { return _deployEnabled && !_isConnectionInProgress && !_deployInProgress && UiEnabled; }
         set
         {
            _deployEnabled = value;
            RaisePropertyChanged("DeployEnabled");
         }
      }

      private bool _deployInProgress;
      public bool DeployInProgress
      {
         get { return _deployInProgress; }
         set
         {
            _deployInProgress = value;
            RaisePropertyChanged("DeployInProgress");
            RaisePropertyChanged("DeployEnabled");
            RaisePropertyChanged("LoadEnabled");
            RaisePropertyChanged("UiEnabled");
         }
      }

      public bool IsConnectionInProgress
      {
         get { return _isConnectionInProgress; }
         set
         {
            _isConnectionInProgress = value;
            RaisePropertyChanged("IsConnectionInProgress");
            RaisePropertyChanged("SaveEnabled");
            RaisePropertyChanged("LoadEnabled");
            RaisePropertyChanged("DeployEnabled");
            RaisePropertyChanged("UiEnabled");
         }
      }

      private bool _uiEnabled           = true;
      private bool _loadEnabled         = true;
      private bool _saveEnabled         = true;
      private bool _deployEnabled       = true;
      /// <summary>
      /// Starts as true, so Load, Save and Deploy stay disabled until IsConnectionInProgress is set
      /// to false.
      /// </summary>
      private bool _isConnectionInProgress = true;
   }

}
