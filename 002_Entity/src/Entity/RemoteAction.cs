/*
 * Gives an action a target computer and a credential, with the name set to "localhost" at
 * construction and again whenever ValidateParameters finds it blank. The static IsLocal decides
 * whether a name means this machine by comparing its DNS addresses with this host's addresses and
 * the loopbacks.
 */
#region Usings

using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Properties;

using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

#endregion

namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a remote action.
    /// </summary>
    public abstract class RemoteAction : RemoteAction<IRemoteActionResult>, IRemoteAction
    {
        protected RemoteAction()
        {
        }
    }

    /// <summary>
    /// Representation of a remote action.
    /// </summary>
    /// <typeparam name="TResultType">Action result type. <seealso cref="IActionResult"/></typeparam>
    public abstract class RemoteAction<TResultType> : Action<TResultType>, IRemoteAction<TResultType> where TResultType : IRemoteActionResult
    {
        public const string DefaultComputerName = "localhost";

        protected RemoteAction() : base()
        {
            ComputerName = RemoteAction<TResultType>.DefaultComputerName;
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
            // The static check ignores its type argument, so the IRemoteActionResult instantiation
            // gives the same answer as any other.
            return RemoteAction<IRemoteActionResult>.IsLocal(ComputerName);
        }

        public override bool ValidateParameters()
        {
            var isValid = base.ValidateParameters();
            try
            {
                // Null, empty or whitespace names become "localhost" during the validation that
                // Execute performs.
                if (String.IsNullOrWhiteSpace(ComputerName))
                {
                    ComputerName = RemoteAction<TResultType>.DefaultComputerName;
                }
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);
                throw;
            }
            return isValid;
        }

        public static bool IsLocal(String computerName)
        {
            var isLocal = false;

            // Null and "." count as local without any DNS lookup.
            if (computerName == null)
            {
                return true;
            }

            if (String.Equals(computerName, ".", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // This lookup of the host's own addresses sits outside the try, so a failure here
            // propagates to the caller.
            var network = Dns.GetHostAddresses(Dns.GetHostName()).Concat(new[] { IPAddress.Loopback, IPAddress.IPv6Loopback });
            try
            {
                isLocal = Dns.GetHostEntry(computerName).AddressList.Join(network, t => t, l => l, (t, l) => t).Any();
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);
            }
            return isLocal;
        }
    }
}
