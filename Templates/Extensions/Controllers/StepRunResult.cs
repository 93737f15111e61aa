using System.Collections.Generic;
using System.Linq;
using EvveVex.SmartDeployment.Engine.Model;

namespace EvveVex.SmartDeployment.Extensions.Controllers
{
    /// <summary>
    /// The outcome of a template step: its actions, with their status, result and details.
    /// </summary>
    public class StepRunResult
    {
        /// <summary>
        /// Creates the result of a step that ran <paramref name="actions"/>.
        /// </summary>
        /// <param name="actions">The step's actions</param>
        public StepRunResult(IEnumerable<OperationAction> actions)
        {
            Actions = actions.ToList();
        }

        /// <summary>
        /// Gets the step's actions.
        /// </summary>
        public IEnumerable<OperationAction> Actions { get; }

        /// <summary>
        /// Gets a value indicating whether an action of the step failed.
        /// </summary>
        public bool IsFaulted => Actions.Any(a => a.IsBad);
    }
}
