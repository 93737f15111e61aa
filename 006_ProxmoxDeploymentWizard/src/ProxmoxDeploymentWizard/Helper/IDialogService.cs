/*
 * Opens a wizard window chosen by WizardPage, either blocking or as a Task, with an optional data
 * context.
 */
using System.Threading.Tasks;
namespace ProxmoxDeploymentWizard.Helper
{
    public interface IDialogService
    {
        void ShowDialog(WizardPage page);
        void ShowDialog(WizardPage page, object dataContext);

        Task ShowDialogAsync(WizardPage page);
        Task ShowDialogAsync(WizardPage page, object dataContext);
    }
}
