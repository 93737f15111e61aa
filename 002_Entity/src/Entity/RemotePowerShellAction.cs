#region Usings

using EvveVex.SmartDeployment.Common.Logging;

using System;
using System.Net;

#endregion

namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a remote power shell action.
    /// </summary>
    public abstract class RemotePowerShellAction : RemotePowerShellAction<IRemotePowerShellActionResult>, IRemotePowerShellAction
    {
        /// <summary>
        /// Fixes the result type to IRemotePowerShellActionResult.
        /// </summary>
        protected RemotePowerShellAction()
        {
        }
    }

    /// <summary>
    /// Representation of a remote power shell action.
    /// </summary>
    /// <typeparam name="TResultType">Action result type. <seealso cref="IActionResult"/></typeparam>
    public abstract class RemotePowerShellAction<TResultType> : PowerShellAction<TResultType>, IRemotePowerShellAction<TResultType> where TResultType : IRemotePowerShellActionResult
    {
        /// <summary>
        /// Repeats the computer name handling of RemoteAction, because this class derives from
        /// PowerShellAction rather than RemoteAction.
        /// </summary>
        protected RemotePowerShellAction() : base()
        {
            ComputerName = "localhost";
        }

        /// <summary>
        /// Computer name of remote computer.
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
        /// Runs the PowerShell validation first, which also replaces a null ModuleList, then resets
        /// a null or blank ComputerName to localhost.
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
