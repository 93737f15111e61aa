namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a sql server prerequisite result.
    /// </summary>
    public interface ISqlServerPrerequisiteResult : IRemotePrerequisiteResult
    {
    }
}
