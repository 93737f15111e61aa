#region Usings

using System.Collections.Generic;

#endregion

namespace EvveVex.SmartDeployment.Common.Repository
{
    /// <summary>
    /// Interface for search criteria of repository items.
    /// </summary>
    public interface IDataCriteria
    {
        /// <summary>
        /// Gets parameter list for the search method.
        /// </summary>
        IEnumerable<IDataParameter> ParameterList { get; }
    }
}
