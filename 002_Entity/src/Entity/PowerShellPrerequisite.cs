/*
 * Adds polling to PowerShell actions: WaitResultState reruns the script every 10 seconds until its
 * result has the requested state or the time limit passes. It then returns the last result, which
 * may still be in another state.
 */
#region Usings

using System;
using System.Threading;

#endregion

namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a power shell prerequisite.
    /// </summary>
    public abstract class PowerShellPrerequisite : PowerShellPrerequisite<IPowerShellPrerequisiteResult>, IPowerShellPrerequisite
    {
        protected PowerShellPrerequisite()
        {
        }
    }

    /// <summary>
    /// Representation of a power shell prerequisite.
    /// </summary>
    /// <typeparam name="TResultType">Action result type. <seealso cref="IPrerequisiteResult"/></typeparam>
    public abstract class PowerShellPrerequisite<TResultType> : PowerShellAction<TResultType>, IPowerShellPrerequisite<TResultType> where TResultType : IPowerShellPrerequisiteResult
    {
        readonly TimeSpan _sleepSpan = TimeSpan.FromMilliseconds(10000);

        public TResultType WaitResultState(ResultState state)
        {
            // Int32.MaxValue milliseconds, about 24.8 days, is the default limit.
            return WaitResultState(state, Int32.MaxValue);
        }
        public TResultType WaitResultState(ResultState state, int milliseconds)
        {
            return WaitResultState(state, TimeSpan.FromMilliseconds(milliseconds));
        }
        public TResultType WaitResultState(ResultState state, TimeSpan timeSpan)
        {
            var currentTime = DateTime.Now;
            var result = Execute();
            while (result.State != state)
            {
                // The limit is checked only after a mismatch, so the first run always happens and
                // the last run can start past the limit. E.g. with a 15-second limit, runs start
                // at about 0, 10 and 20 seconds.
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
