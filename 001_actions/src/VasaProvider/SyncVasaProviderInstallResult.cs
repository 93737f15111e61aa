/*
 * Result type for the VASA provider sync install, adding no members to ActionResult.
 */
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.VasaProvider
{
    public class SyncVasaProviderInstallResult : ActionResult
    {
    }
}
