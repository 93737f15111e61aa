/*
 * Runs the inherited Execute and copies its boolean raw result into IsHyperVInstalledCompletely
 * before marking the check successful.
 */
using System;
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.TIN
{
    public class HyperVPrerequisiteResult : RemotePowerShellPrerequisiteResult
    {
        public bool IsHyperVInstalledCompletely { get; set; }
    }

    public class TinHyperVPrerequisite : RemotePowerShellPrerequisite<HyperVPrerequisiteResult>
    {
        public override HyperVPrerequisiteResult Execute()
        {
            HyperVPrerequisiteResult result = base.Execute();
            // A missing result or raw value aborts with an exception rather than reporting false.
            if (result == null || result.RawResult == null)
            {
                throw new NullReferenceException();
            }
            // State becomes Success whether this value is true or false.
            result.IsHyperVInstalledCompletely = (bool)result.RawResult;

            // Updated Result State
            result.State = ResultState.Success;
            return result;
        }
    }
}
