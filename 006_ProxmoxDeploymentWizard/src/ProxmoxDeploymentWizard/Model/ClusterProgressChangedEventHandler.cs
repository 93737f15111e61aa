/*
 * Callback that receives a cluster progress status as text.
 */
namespace ProxmoxDeploymentWizard.Model
{
    public delegate void ClusterProgressChangedEventHandler(string status);
}
