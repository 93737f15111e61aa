namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a remote power shell prerequisite result.
    /// </summary>
    public class RemotePowerShellPrerequisiteResult : PowerShellPrerequisiteResult, IRemotePowerShellPrerequisiteResult
    {
        /// <summary>
        /// Starts as Failed, set by the ActionResult constructor.
        /// </summary>
        public RemotePowerShellPrerequisiteResult()
        {
        }
    }
}
