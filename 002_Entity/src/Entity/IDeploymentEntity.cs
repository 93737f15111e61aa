namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Interface for deployment entity.
    /// </summary>
    public interface IDeploymentEntity : IDataEntity
    {
        /// <summary>
        /// Gets or sets identifier of the deployment.
        /// </summary>
        string DeploymentId { get; set; }
    }
}
