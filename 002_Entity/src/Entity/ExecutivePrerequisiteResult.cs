namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of an executive prerequisite result.
    /// </summary>
    public class ExecutivePrerequisiteResult : PrerequisiteResult, IExecutivePrerequisiteResult
    {
        /// <summary>
        /// Starts as Failed, set by the ActionResult constructor.
        /// </summary>
        public ExecutivePrerequisiteResult()
        {
        }
    }
}
