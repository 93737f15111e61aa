namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a VIM action.
    /// </summary>
    public abstract class VimAction : VimAction<IVimActionResult>, IVimAction
    {
        /// <summary>
        /// Fixes the result type to IVimActionResult.
        /// </summary>
        protected VimAction()
        {
        }
    }

    /// <summary>
    /// Representation of a VIM action.
    /// </summary>
    /// <typeparam name="TResultType">Action result type. <seealso cref="IActionResult"/></typeparam>
    public abstract class VimAction<TResultType> : RemoteAction<TResultType>, IVimAction<TResultType> where TResultType : IVimActionResult
    {
        /// <summary>
        /// Derives from RemoteAction, so ComputerName defaults to localhost.
        /// </summary>
        protected VimAction()
        {
        }
    }
}
