/*
 * Windows Server versions numbered 0 to 3, with All as 4.
 */
namespace ProxmoxDeploymentWizard.Model
{
    public enum WinVersion : int
    {
        Server2016,
        Server2019,
        Server2022,
        Server2025,
        All,
    }
}
