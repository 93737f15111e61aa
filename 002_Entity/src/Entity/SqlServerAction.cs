namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a SQL Server action.
    /// </summary>
    public abstract class SqlServerAction : SqlServerAction<ISqlServerActionResult>, ISqlServerAction
    {
        /// <summary>
        /// Fixes the result type to ISqlServerActionResult.
        /// </summary>
        protected SqlServerAction()
        {
        }
    }

    /// <summary>
    /// Representation of a SQL Server action.
    /// </summary>
    /// <typeparam name="TResultType">Action result type. <seealso cref="ISqlServerActionResult"/></typeparam>
    public abstract class SqlServerAction<TResultType> : RemoteAction<TResultType>, ISqlServerAction<TResultType> where TResultType : ISqlServerActionResult
    {
        /// <summary>
        /// Derives from RemoteAction, so ComputerName defaults to localhost.
        /// </summary>
        protected SqlServerAction()
        {
        }
    }
}
