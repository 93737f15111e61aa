namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a remote prerequisite result.
    /// </summary>
    public interface IRemotePrerequisiteResult : IPrerequisiteResult, IRemoteActionResult
    {
    }
}
