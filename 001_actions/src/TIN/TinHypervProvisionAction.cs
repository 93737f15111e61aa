/*
 * Passes a VM name, guest credentials and script files to the inherited Execute, then marks the
 * result successful.
 */
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.TIN
{
    public class TinHypervProvisionAction : RemotePowerShellAction<RemotePowerShellActionResult>
    {
        public string VmName { get; set; }
        public string GuestUser { get; set; }
        public string GuestPassword { get; set; }
        public string[] ScriptFiles { get; set; }

        public override RemotePowerShellActionResult Execute()
        {
            RemotePowerShellActionResult result = base.Execute();
            // Success is set without checking RawResult.
            result.State = ResultState.Success;

            return result;
        }
    }
}
