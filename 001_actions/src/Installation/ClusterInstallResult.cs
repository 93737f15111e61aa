/*
 * Declares the PowerShell action result type for cluster installs, with no added members.
 */
namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class ClusterInstallResult : Common.Entity.PowerShellActionResult { }
}
