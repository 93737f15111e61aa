/*
 * Run modes of the wizard. Wizard starts at None until ParseArguments chooses another mode.
 */
namespace ProxmoxDeploymentWizard.Model
{
    public enum WizardType : int
    {
        UnattendedDeploy,
        UnattendedDownload,
        DefaultUI,
        None,
    }
}
