namespace EvveVex.SmartDeployment.Common.Repository
{
    /// <summary>
    /// Interface for parameters of repository item search criteria.
    /// </summary>
    public interface IDataParameter
    {
        /// <summary>
        /// Gets name of the search parameter.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets or sets value of the search parameter.
        /// </summary>
        object Value { get; set; }
    }
}
