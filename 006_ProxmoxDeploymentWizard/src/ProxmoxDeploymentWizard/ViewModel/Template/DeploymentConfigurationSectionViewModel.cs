/*
 * Builds the configuration section view models from a fixed list of types, in list order, and
 * publishes them through a static array. Each type is created by reflection, so it needs a public
 * parameterless constructor and must derive from ConfigurationSectionViewModel or the cast throws.
 * Every new instance replaces the shared array and gives each section the dialog and message box
 * services.
 */
using EvveVex.SmartDeployment.Clients.Common.WpfHelper;
using ProxmoxDeploymentWizard.Helper;
using ProxmoxDeploymentWizard.ViewModel.Template;
using System;
using System.Linq;

namespace ProxmoxDeploymentWizard.ViewModel
{
   class DeploymentConfigurationSectionViewModel : BindableBase
   {
      private readonly IDialogService _dialogService;

      private readonly IMessageBoxService _messageBoxService;

      private readonly Type[] _viewMap = new Type[]
      {

         typeof(HostConfigurationSectionViewModel),
         typeof(NetworkConfigurationSectionViewModel),
         typeof(VmConfigurationSectionViewModel),
         typeof(PoolConfigurationSectionViewModel),
      };

      public DeploymentConfigurationSectionViewModel(IDialogService dialogService, IMessageBoxService messageBoxService)
      {
         _dialogService    = dialogService;
         _messageBoxService = messageBoxService;

         Initialize();
      }

      public static ConfigurationSectionViewModel[] SectionsViewModel { get; set; }

      private void Initialize()
      {
         SectionsViewModel = _viewMap.Select(item =>
         {
            ConfigurationSectionViewModel instance = (ConfigurationSectionViewModel) Activator.CreateInstance(item);
            instance.MainDialogService    = _dialogService;
            instance.MainMessageBoxService =  _messageBoxService;
            return instance;
         }).ToArray();
      }
   }
}
