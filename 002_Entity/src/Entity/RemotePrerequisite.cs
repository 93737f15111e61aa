#region Usings

using EvveVex.SmartDeployment.Common.Logging;

using System;
using System.Net;

#endregion

namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a remote prerequisite.
    /// </summary>
    public abstract class RemotePrerequisite : RemotePrerequisite<IRemotePrerequisiteResult>, IRemotePrerequisite
    {
        /// <summary>
        /// Fixes the result type to IRemotePrerequisiteResult.
        /// </summary>
        protected RemotePrerequisite()
        {
        }
    }

    /// <summary>
    /// Representation of a remote prerequisite.
    /// </summary>
    /// <typeparam name="TResultType">Action result type. <seealso cref="IPrerequisiteResult"/></typeparam>
    public abstract class RemotePrerequisite<TResultType> : Prerequisite<TResultType>, IRemotePrerequisite<TResultType> where TResultType : IRemotePrerequisiteResult
    {
        /// <summary>
        /// Derives from Prerequisite to get polling, so the computer name handling of RemoteAction
        /// is repeated here.
        /// </summary>
        protected RemotePrerequisite() : base()
        {
            ComputerName = "localhost";
        }

        /// <summary>
        /// Computer name of remote computer where the prerequisite will be applied.
        /// </summary>
        public String ComputerName { get; set; }

        public NetworkCredential Credential { get; set; }

        /// <summary>
        /// Checks if the computer name is local.
        /// </summary>
        /// <returns><c>true</c>, if name is local, <c>false</c> otherwise.</returns>
        public virtual bool IsLocal()
        {
            // Uses the same local-name check as RemoteAction.
            return RemoteAction<IRemoteActionResult>.IsLocal(ComputerName);
        }

        /// <summary>
        /// Runs the base validation first, then resets a null or blank ComputerName to localhost.
        /// </summary>
        public override bool ValidateParameters()
        {
            var isValid = base.ValidateParameters();
            try
            {
                if (String.IsNullOrWhiteSpace(ComputerName))
                {
                    ComputerName = "localhost";
                }
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);
                throw;
            }
            return isValid;
        }
    }
}
