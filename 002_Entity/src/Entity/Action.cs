#region Usings

using EvveVex.SmartDeployment.Common.Logging;

using System;

#endregion

namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of an action.
    /// </summary>
    public abstract class Action : Action<IActionResult>, IAction
    {
        /// <summary>
        /// Non-generic form that fixes the result type to IActionResult, so callers can use IAction
        /// without naming a result type.
        /// </summary>
        protected Action()
        {
        }
    }

    /// <summary>
    /// Representation of an action.
    /// </summary>
    /// <typeparam name="TResultType">Action result type. <seealso cref="IActionResult"/></typeparam>
    public abstract class Action<TResultType> : DeploymentEntity, IAction<TResultType> where TResultType : IActionResult
    {
        /// <summary>
        /// Action result type.
        /// </summary>
        public Type ResultType => typeof (TResultType);

        /// <summary>
        /// This method is used to execute action codes.
        /// </summary>
        /// <exception cref="ActionParameterException">Exception is thrown if action parameters are not in the correct format. <seealso cref="ActionParameterException"/></exception>
        /// <returns>Returns the return value of the action. <seealso cref="IActionResult"/></returns>
        public virtual TResultType Execute()
        {
            // ValidateParameters runs first, and a false result becomes an
            // ActionParameterException, so overrides only need to report validity.
            try
            {
                if (!ValidateParameters())
                {
                    throw new ActionParameterException();
                }
            }
            catch (Exception exception)
            {
                // Every failure here, including the parameter exception, is logged and then
                // rethrown unchanged.
                DeploymentLog.Write(exception);
                throw;
            }

            // PowerShellAction calls this only for its validation and ignores the value returned.
            return default(TResultType);
        }

        /// <summary>
        /// This method is used to validate action parameters.
        /// </summary>
        /// <returns><c>true</c>, if action parameters are in the correct format, <c>false</c> otherwise.</returns>
        public virtual bool ValidateParameters()
        {
            return true;
        }
    }
}
