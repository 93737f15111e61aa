/*
 * Joins prerequisite waiting with the remote action's computer name, credential and locality
 * check.
 */
#region Usings


#endregion

namespace EvveVex.SmartDeployment.Common.Entity
{
    public interface IRemotePrerequisite : IRemotePrerequisite<IRemotePrerequisiteResult>
    {
    }

    public interface IRemotePrerequisite<out TResultType> : IPrerequisite<TResultType>, IRemoteAction<TResultType> where TResultType : IRemotePrerequisiteResult
    {
    }
}
