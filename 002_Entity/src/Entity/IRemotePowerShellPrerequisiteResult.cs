namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a remote power shell prerequisite result.
    /// </summary>
    public interface IRemotePowerShellPrerequisiteResult : IPowerShellPrerequisiteResult, IRemotePrerequisiteResult
    {
    }
}
