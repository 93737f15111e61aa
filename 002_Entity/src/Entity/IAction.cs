#region Usings

using System;

#endregion

namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Non-generic form that fixes the result type to IActionResult. Because the parameter is
    /// covariant, an IAction with a derived result can also be used as
    /// IAction&lt;IActionResult&gt;.
    /// </summary>
    public interface IAction : IAction<IActionResult>
    {
    }

    /// <summary>
    /// Interface for an action.
    /// </summary>
    public interface IAction<out TResultType> : IDeploymentEntity where TResultType : IActionResult
    {
        /// <summary>
        /// Gets type of the execution result.
        /// </summary>
        /// <value>The type.</value>
        Type ResultType { get; }

        /// <summary>
        /// This method is used to execute action codes.
        /// </summary>
        /// <exception cref="ActionParameterException">Exception is thrown if action parameters are not in the correct format. <seealso cref="ActionParameterException"/></exception>
        /// <returns>Returns the return value of the action. <seealso cref="IActionResult"/></returns>
        TResultType Execute();

        /// <summary>
        /// This method is used to validate action parameters.
        /// </summary>
        /// <returns><c>true</c>, if action parameters are in the correct format, <c>false</c> otherwise.</returns>
        bool ValidateParameters();
    }
}
