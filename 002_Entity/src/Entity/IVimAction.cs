/*
 * Declares VIM actions as remote actions returning VIM action results.
 */
namespace EvveVex.SmartDeployment.Common.Entity
{
    public interface IVimAction : IVimAction<IVimActionResult>
    {
    }

    public interface IVimAction<out TResultType> : IRemoteAction<TResultType> where TResultType : IVimActionResult
    {
    }
}
