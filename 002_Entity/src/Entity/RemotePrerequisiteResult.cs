namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a remote prerequisite result.
    /// </summary>
    public class RemotePrerequisiteResult : PrerequisiteResult, IRemotePrerequisiteResult
    {
        /// <summary>
        /// Starts as Failed, set by the ActionResult constructor.
        /// </summary>
        public RemotePrerequisiteResult()
        {
        }
    }
}
