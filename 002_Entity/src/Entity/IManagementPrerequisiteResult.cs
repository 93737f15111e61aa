namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a management prerequisite result.
    /// </summary>
    public interface IManagementPrerequisiteResult : IRemotePrerequisiteResult
    {
    }
}
