/*
 * Pairs a server name with its UpdateStatus.
 */
using ProxmoxDeploymentWizard.Common;

namespace ProxmoxDeploymentWizard.ViewModel
{
   public class ProxmoxServer
   {
      public string Name { get; set; }

      public UpdateStatus UpdateStatus { get; set; }
   }
}
