namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of an sql server action result.
    /// </summary>
    public interface ISqlServerActionResult : IRemoteActionResult
    {
    }
}
