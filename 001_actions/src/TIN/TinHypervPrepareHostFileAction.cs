/*
 * Runs the inherited Execute and marks success only when the raw result is true.
 */
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.TIN
{
    public class TinHypervPrepareHostFileAction : RemotePowerShellAction<RemotePowerShellActionResult>
    {
        public override RemotePowerShellActionResult Execute()
        {
            RemotePowerShellActionResult result = base.Execute();
            // Unboxing throws when RawResult is null or not a bool.
            if ((bool)result.RawResult)
            {
                result.State = ResultState.Success;
            }

            return result;
        }
    }
}
