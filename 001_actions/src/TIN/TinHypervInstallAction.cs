/*
 * Runs the inherited Execute, marks it successful, and sets IsRestartNeeded from RestartNeeded on
 * the raw result, whether that is a single object or a collection.
 */
using System.Collections;
using System.Runtime.ExceptionServices;
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.TIN
{
    public class HypervInstallActionResult : RemotePowerShellActionResult
    {
        public bool IsRestartNeeded { get; set; }
    }

    public class TinHypervInstallAction : RemotePowerShellAction<HypervInstallActionResult>
    {
        public override HypervInstallActionResult Execute()
        {
            HypervInstallActionResult result = base.Execute();
            result.State = ResultState.Success;
            // A null RawResult leaves IsRestartNeeded false.
            if (result.RawResult != null)
            {
                if (!(result.RawResult is IEnumerable))
                {
                    // This uses dynamic binding, so a missing RestartNeeded member fails only at
                    // runtime.
                    result.IsRestartNeeded = ((dynamic)result.RawResult).RestartNeeded;
                }
                else
                {
                    foreach (dynamic res in (IEnumerable)result.RawResult)
                    {
                        // The loop stops at the first true value; with three items where only the
                        // second is true, the third is never read.
                        if (res.RestartNeeded)
                        {
                            result.IsRestartNeeded = true;
                            break;
                        }
                    }
                }
            }
            return result;
        }
    }
}
