/*
 * Runs the inherited Execute for an ESX server and reports success regardless of its outcome.
 */
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.TIN
{
    public class TinEsxPrepareLinuxProvisionAction : RemotePowerShellAction<RemotePowerShellActionResult>
    {
        public string EsxServer { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        
        public override RemotePowerShellActionResult Execute()
        {
            RemotePowerShellActionResult result = base.Execute();
            // Neither RawResult nor the returned State is inspected, so any result that comes back
            // is marked successful.
            result.State = ResultState.Success;

            return result;
        }
    }
}
