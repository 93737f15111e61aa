/*
 * Callback that receives the new DeploymentStateEnum value.
 */
namespace ProxmoxDeploymentWizard.Model
{
    public delegate void DeploymentStateChangedEventHandler(DeploymentStateEnum state);
}
