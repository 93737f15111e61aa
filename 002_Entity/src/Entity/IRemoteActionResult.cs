namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a remote action result.
    /// </summary>
    public interface IRemoteActionResult : IActionResult
    {
    }
}
