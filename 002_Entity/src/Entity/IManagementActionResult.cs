namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a management action result.
    /// </summary>
    public interface IManagementActionResult : IRemoteActionResult
    {
    }
}
