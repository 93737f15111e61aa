namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of an action result.
    /// </summary>
    public interface IActionResult : IDeploymentEntity
    {
        /// <summary>
        /// Gets <see cref="Entity.ResultState"/>.
        /// </summary>
        /// <value>Action result state.</value>
        ResultState State { get; }
    }
}
