namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a management action result.
    /// </summary>
    public class ManagementActionResult : ActionResult, IManagementActionResult
    {
        /// <summary>
        /// Starts as Failed, set by the ActionResult constructor.
        /// </summary>
        public ManagementActionResult()
        {
        }
    }
}
