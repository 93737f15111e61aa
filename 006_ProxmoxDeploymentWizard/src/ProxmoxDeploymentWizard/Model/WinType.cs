namespace ProxmoxDeploymentWizard.Model
{
    public enum WinType : int
    {
        DesktopExperience,
        Core,
        All
    }
}
