namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a prerequisite result.
    /// </summary>
    public interface IPrerequisiteResult : IActionResult
    {
    }
}
