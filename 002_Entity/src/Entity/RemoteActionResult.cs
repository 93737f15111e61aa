namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a remote action result.
    /// </summary>
    public class RemoteActionResult : ActionResult, IRemoteActionResult
    {
        /// <summary>
        /// Starts as Failed, set by the ActionResult constructor.
        /// </summary>
        public RemoteActionResult()
        {
        }
    }
}
