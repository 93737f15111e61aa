namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a VIM prerequisite.
    /// </summary>
    public abstract class VimPrerequisite : VimPrerequisite<IVimPrerequisiteResult>, IVimPrerequisite
    {
        /// <summary>
        /// Fixes the result type to IVimPrerequisiteResult.
        /// </summary>
        protected VimPrerequisite()
        {
        }
    }

    /// <summary>
    /// Representation of a VIM prerequisite.
    /// </summary>
    /// <typeparam name="TResultType">Action result type. <seealso cref="IPrerequisiteResult"/></typeparam>
    public abstract class VimPrerequisite<TResultType> : RemotePrerequisite<TResultType>, IVimPrerequisite<TResultType> where TResultType : IVimPrerequisiteResult
    {
        /// <summary>
        /// Derives from RemotePrerequisite, so it gets polling and a localhost default computer
        /// name.
        /// </summary>
        protected VimPrerequisite()
        {
        }
    }
}
