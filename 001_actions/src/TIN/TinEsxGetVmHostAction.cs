/*
 * Defines an action that takes an ESX server and credentials and returns the host's version
 * string; it adds no logic to the inherited Execute.
 */
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.TIN
{
    public class TinEsxGetVmHostResult : RemotePowerShellActionResult
    {
        public string VmHostVersion { get; set; }
    }

    public class TinEsxGetVmHostAction : RemotePowerShellAction<TinEsxGetVmHostResult>
    {
        public string EsxServer { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
    }
}
