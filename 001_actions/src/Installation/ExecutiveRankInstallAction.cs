/*
 * Pushes a configured rank to a remote computer. Execute connects through ManagementProxy with the
 * inherited ComputerName and Credential, assigns Rank on that connection, and marks the result
 * successful. Any failure is logged and rethrown, so the caller gets the exception rather than a
 * Failure state.
 */
using System;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class ExecutiveRankResult : ManagementActionResult
    {
    }

    public class ExecutiveRankInstallAction : ManagementAction<ExecutiveRankResult>
    {
        /// <summary>
        /// Gets or sets the rank.
        /// </summary>
        public uint Rank { get; set; }

        /// <summary>
        /// Execute the action.
        /// </summary>
        /// <returns>Result of the action execution.</returns>
        public override ExecutiveRankResult Execute()
        {
            // The base result is reused when there is one, so the state set below lands on it.
            ExecutiveRankResult result = base.Execute() ?? new ExecutiveRankResult();

            try
            {
                ManagementProxy.Connect(ComputerName, Credential).Rank = Rank;

                result.State = ResultState.Success;
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }
    }
}
