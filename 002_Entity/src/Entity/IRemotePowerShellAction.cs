#region Usings


#endregion

namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a remote power shell action.
    /// </summary>
    public interface IRemotePowerShellAction : IRemotePowerShellAction<IRemotePowerShellActionResult>
    {
    }

    /// <summary>
    /// Representation of a remote power shell action.
    /// </summary>
    /// <typeparam name="TResultType">Action result type. <seealso cref="IActionResult"/></typeparam>
    public interface IRemotePowerShellAction<out TResultType> : IPowerShellAction<TResultType>, IRemoteAction<TResultType> where TResultType : IRemotePowerShellActionResult
    {
    }
}
