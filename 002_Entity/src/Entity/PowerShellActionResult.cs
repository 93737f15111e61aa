namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a power shell action result.
    /// </summary>
    public class PowerShellActionResult : ActionResult, IPowerShellActionResult
    {
        public object RawResult { get; set; }

        /// <summary>
        /// Starts as Failed, set by the ActionResult constructor.
        /// </summary>
        public PowerShellActionResult()
        {
        }
    }
}
