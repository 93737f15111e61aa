namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a remote power shell action result.
    /// </summary>
    public class RemotePowerShellActionResult : PowerShellActionResult, IRemotePowerShellActionResult
    {
        /// <summary>
        /// Starts as Failed, set by the ActionResult constructor.
        /// </summary>
        public RemotePowerShellActionResult()
        {
        }
    }
}
