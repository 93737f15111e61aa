/*
 * Runs the inherited Execute and marks success only when the result's Count is above zero.
 */
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.TIN
{
    public class TinHypervGetVmHostResult : RemotePowerShellActionResult
    {
        public int Count { get; set; }
    }

    public class TinHypervGetVmHostAction : RemotePowerShellAction<TinHypervGetVmHostResult>
    {
        public override TinHypervGetVmHostResult Execute()
        {
            TinHypervGetVmHostResult result = base.Execute();

            // With a Count of 0, State stays as base.Execute left it.
            if (result.Count > 0)
            {
                result.State = ResultState.Success;
            }

            return result;
        }
    }
}
