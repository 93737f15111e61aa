namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a power shell prerequisite result.
    /// </summary>
    public interface IPowerShellPrerequisiteResult : IPowerShellActionResult, IPrerequisiteResult
    {
    }
}
