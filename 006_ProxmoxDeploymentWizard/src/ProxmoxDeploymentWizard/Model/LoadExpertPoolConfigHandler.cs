/*
 * Callback given an OperationAction that returns a bool about loading expert pool configuration.
 */
using EvveVex.SmartDeployment.Engine.Model;

namespace ProxmoxDeploymentWizard.Model
{
    public delegate bool LoadExpertPoolConfigHandler(OperationAction action);
}
