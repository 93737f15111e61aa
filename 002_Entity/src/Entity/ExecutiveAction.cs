namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of an executive action.
    /// </summary>
    public abstract class ExecutiveAction : ExecutiveAction<IExecutiveActionResult>, IExecutiveAction
    {
        /// <summary>
        /// Fixes the result type to IExecutiveActionResult.
        /// </summary>
        protected ExecutiveAction()
        {
        }
    }

    /// <summary>
    /// Representation of an executive action.
    /// </summary>
    /// <typeparam name="TResultType">Action result type. <seealso cref="IActionResult"/></typeparam>
    public abstract class ExecutiveAction<TResultType> : RemoteAction<TResultType>, IExecutiveAction<TResultType> where TResultType : IExecutiveActionResult
    {
        /// <summary>
        /// Derives from RemoteAction, so ComputerName defaults to localhost.
        /// </summary>
        protected ExecutiveAction()
        {
        }
    }
}
