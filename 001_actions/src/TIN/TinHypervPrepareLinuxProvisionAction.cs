/*
 * Runs the inherited Execute and marks its result successful without looking at RawResult or the
 * returned State.
 */
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.TIN
{
    public class TinHypervPrepareLinuxProvisionAction : RemotePowerShellAction<RemotePowerShellActionResult>
    {
        public override RemotePowerShellActionResult Execute()
        {
            RemotePowerShellActionResult result = base.Execute();
            result.State = ResultState.Success;

            return result;
        }
    }
}
