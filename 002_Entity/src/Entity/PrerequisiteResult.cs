namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a prerequisite result.
    /// </summary>
    public class PrerequisiteResult : ActionResult, IPrerequisiteResult
    {
        /// <summary>
        /// Starts as Failed, set by the ActionResult constructor.
        /// </summary>
        public PrerequisiteResult()
        {
        }
    }
}
