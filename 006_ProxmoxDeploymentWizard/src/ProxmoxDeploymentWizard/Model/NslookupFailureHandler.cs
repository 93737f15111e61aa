/*
 * Callback given an OperationAction that returns a bool when an nslookup fails.
 */
using EvveVex.SmartDeployment.Engine.Model;

namespace ProxmoxDeploymentWizard.Model
{
    public delegate bool NslookupFailureHandler(OperationAction action);
}
