namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of an executive action result.
    /// </summary>
    public interface IExecutiveActionResult : IRemoteActionResult
    {
    }
}
