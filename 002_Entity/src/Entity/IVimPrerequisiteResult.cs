namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a VIM prerequisite result.
    /// </summary>
    public interface IVimPrerequisiteResult : IRemotePrerequisiteResult
    {
    }
}
