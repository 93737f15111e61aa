namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of an executive action result.
    /// </summary>
    public class ExecutiveActionResult : ActionResult, IExecutiveActionResult
    {
        /// <summary>
        /// Starts as Failed, set by the ActionResult constructor.
        /// </summary>
        public ExecutiveActionResult()
        {
        }
    }
}
