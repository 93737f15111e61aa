namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a management action.
    /// </summary>
    public abstract class ManagementAction : ManagementAction<IManagementActionResult>, IManagementAction
    {
        /// <summary>
        /// Fixes the result type to IManagementActionResult.
        /// </summary>
        protected ManagementAction()
        {
        }
    }

    /// <summary>
    /// Representation of a management action.
    /// </summary>
    /// <typeparam name="TResultType">Action result type. <seealso cref="IActionResult"/></typeparam>
    public abstract class ManagementAction<TResultType> : RemoteAction<TResultType>, IManagementAction<TResultType> where TResultType : IManagementActionResult
    {
        /// <summary>
        /// Derives from RemoteAction, so ComputerName defaults to localhost.
        /// </summary>
        protected ManagementAction()
        {
        }
    }
}
