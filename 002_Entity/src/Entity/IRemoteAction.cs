#region Usings

using System.Net;

#endregion

namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Non-generic form that fixes the result type to IRemoteActionResult.
    /// </summary>
    public interface IRemoteAction : IRemoteAction<IRemoteActionResult>
    {
    }

    /// <summary>
    /// Interface for a remote action.
    /// </summary>
    public interface IRemoteAction<out TResultType> : IAction<TResultType> where TResultType : IRemoteActionResult
    {
        /// <summary>
        /// Gets or sets computer name of remote computer.
        /// </summary>
        string ComputerName { get; set; }

        /// <summary>
        /// No constructor assigns this, so it stays null until a caller sets it.
        /// </summary>
        NetworkCredential Credential { get; set; }

        /// <summary>
        /// Checks if the computer name is local.
        /// </summary>
        /// <returns><c>true</c>, if name is local, <c>false</c> otherwise.</returns>
        bool IsLocal();
    }
}
