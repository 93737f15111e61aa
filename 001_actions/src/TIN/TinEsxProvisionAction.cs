/*
 * Passes an ESX server and credentials, a VM name, guest credentials and script files to the
 * inherited Execute, then marks the result successful.
 */
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.TIN
{
    public class TinEsxProvisionAction : RemotePowerShellAction<RemotePowerShellActionResult>
    {
        public string EsxServer { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string VmName { get; set; }
        public string GuestUser { get; set; }
        public string GuestPassword { get; set; }
        public string[] ScriptFiles { get; set; }

        public override RemotePowerShellActionResult Execute()
        {
            RemotePowerShellActionResult result = base.Execute();
            // RawResult is not checked here, so success is set for any returned result.
            result.State = ResultState.Success;

            return result;
        }
    }
}
