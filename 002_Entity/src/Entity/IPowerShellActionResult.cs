namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a power shell action result.
    /// </summary>
    public interface IPowerShellActionResult : IActionResult
    {
        /// <summary>
        /// Gets raw result data.
        /// </summary>
        /// <value>The raw result.</value>
        object RawResult { get; }
    }
}
