/*
 * Declares prerequisites as actions that also offer WaitResultState, which returns a result for a
 * requested ResultState, optionally bounded by milliseconds or a TimeSpan.
 */
#region Usings

using System;

#endregion

namespace EvveVex.SmartDeployment.Common.Entity
{
    public interface IPrerequisite : IPrerequisite<IPrerequisiteResult>
    {
    }

    /// <summary>
    /// Interface for a prerequisite.
    /// </summary>
    public interface IPrerequisite<out TResultType> : IAction<TResultType> where TResultType : IPrerequisiteResult
    {
        TResultType WaitResultState(ResultState state);
        TResultType WaitResultState(ResultState state, int milliseconds);
        TResultType WaitResultState(ResultState state, TimeSpan timeSpan);
    }
}
