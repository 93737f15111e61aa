namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a management prerequisite result.
    /// </summary>
    public class ManagementPrerequisiteResult : PrerequisiteResult, IManagementPrerequisiteResult
    {
        /// <summary>
        /// Starts as Failed, set by the ActionResult constructor.
        /// </summary>
        public ManagementPrerequisiteResult()
        {
        }
    }
}
