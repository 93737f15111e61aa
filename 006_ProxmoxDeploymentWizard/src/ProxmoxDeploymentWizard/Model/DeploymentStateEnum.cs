/*
 * Deployment states. FirstTry is the default value 0.
 */
namespace ProxmoxDeploymentWizard.Model
{
    public enum DeploymentStateEnum : int
    {
        FirstTry,
        InProgress,
        Finished,
    }
}
