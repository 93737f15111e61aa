/*
 * Lists the wizard's windows with fixed integer values 0 to 10. IDialogService takes one of these
 * to choose which window to open.
 */
namespace ProxmoxDeploymentWizard
{
    public enum WizardPage : int
    {
        AboutWindow = 0,
        LoginWindow = 1,
        VmConfigurationWindow = 2,
        HostConfigurationWindow = 3,
        NetworkConfigurationWindow = 4,
        PoolConfigurationWindow = 5,
        DeploymentWindow = 6,
        SelectionWindow = 7,
        DcsAdminWindow = 8,
        DownloadWindow = 9,
        SelectWinVersionWindow = 10
    }
}
