/*
 * Defines prerequisites as pollable actions: WaitResultState calls Execute, and while the result's
 * State differs from the one requested, sleeps 10 seconds and calls it again, stopping once the
 * time limit has elapsed.
 */
#region Usings

using System;
using System.Threading;

#endregion

namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a prerequisite.
    /// </summary>
    public abstract class Prerequisite : Prerequisite<IPrerequisiteResult>, IPrerequisite
    {
        protected Prerequisite()
        {
        }
    }

    /// <summary>
    /// Representation of a prerequisite.
    /// </summary>
    /// <typeparam name="TResultType">Action result type. <seealso cref="IPrerequisiteResult"/></typeparam>
    public abstract class Prerequisite<TResultType> : Action<TResultType>, IPrerequisite<TResultType> where TResultType : IPrerequisiteResult
    {
        /// <summary>
        /// Fixed pause between successive executions.
        /// </summary>
        readonly TimeSpan _sleepSpan = TimeSpan.FromMilliseconds(10000);

        public TResultType WaitResultState(ResultState state)
        {
            return WaitResultState(state, Int32.MaxValue);
        }
        public TResultType WaitResultState(ResultState state, int milliseconds)
        {
            return WaitResultState(state, TimeSpan.FromMilliseconds(milliseconds));
        }
        /// <summary>
        /// Elapsed time is measured with DateTime.Now, so a change of the local clock shortens or
        /// lengthens the wait. The last result is returned whether or not it matched.
        /// </summary>
        public TResultType WaitResultState(ResultState state, TimeSpan timeSpan)
        {
            var currentTime = DateTime.Now;
            var result = Execute();
            while (result.State != state)
            {
                if (currentTime + timeSpan < DateTime.Now)
                {
                    break;
                }
                Thread.Sleep(_sleepSpan);
                result = Execute();
            }
            return result;
        }
    }
}
