namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Base class for deployment entities.
    /// </summary>
    public abstract class DeploymentEntity : DataEntity, IDeploymentEntity
    {
        /// <summary>
        /// DeploymentId is marked [DataId], so it is part of the computed Id of every derived
        /// entity.
        /// </summary>
        protected DeploymentEntity()
        {
        }

        /// <summary>
        /// Gets or sets identifier of the deployment.
        /// </summary>
        [DataId]
        public string DeploymentId { get; set; }
    }
}
