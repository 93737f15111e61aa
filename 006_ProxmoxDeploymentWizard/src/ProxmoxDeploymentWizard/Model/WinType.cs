namespace ProxmoxDeploymentWizard.Model
{
    /// <summary>
    /// Full is an alias of DesktopExperience: both have value 0 and compare equal.
    /// </summary>
    public enum WinType : int
    {
        DesktopExperience,
        Core,
        All,
        Full = DesktopExperience // the name DownloadViewModel uses
    }
}
