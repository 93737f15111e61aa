namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a SQL Server prerequisite.
    /// </summary>
    public abstract class SqlServerPrerequisite : SqlServerPrerequisite<ISqlServerPrerequisiteResult>, ISqlServerPrerequisite
    {
        /// <summary>
        /// Fixes the result type to ISqlServerPrerequisiteResult.
        /// </summary>
        protected SqlServerPrerequisite()
        {
        }
    }

    /// <summary>
    /// Representation of a SQL Server prerequisite.
    /// </summary>
    /// <typeparam name="TResultType">Action result type. <seealso cref="IPrerequisiteResult"/></typeparam>
    public abstract class SqlServerPrerequisite<TResultType> : RemotePrerequisite<TResultType>, ISqlServerPrerequisite<TResultType> where TResultType : ISqlServerPrerequisiteResult
    {
        /// <summary>
        /// Derives from RemotePrerequisite, so it gets WaitResultState polling and a localhost
        /// default computer name.
        /// </summary>
        protected SqlServerPrerequisite()
        {
        }
    }
}
