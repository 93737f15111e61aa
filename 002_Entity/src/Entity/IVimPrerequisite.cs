/*
 * Declares VIM prerequisites as remote prerequisites returning VIM prerequisite results.
 */
namespace EvveVex.SmartDeployment.Common.Entity
{
    public interface IVimPrerequisite : IVimPrerequisite<IVimPrerequisiteResult>
    {
    }

    public interface IVimPrerequisite<out TResultType> : IRemotePrerequisite<TResultType> where TResultType : IVimPrerequisiteResult
    {
    }
}
