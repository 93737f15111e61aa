namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Interface for entities.
    /// </summary>
    public interface IDataEntity
    {
        /// <summary>
        /// gets Id of the entity.
        /// </summary>
        string Id { get; }
    }
}
