// Stand-in for EvveVex.Integrations.Common.Management.EvveVexManagementService (maker's shared library):
// the management service of a Windows host (WMI root\cimv2) over the real System.Management.
using System.Security;

namespace EvveVex.Integrations.Common.Management
{
    /// <summary>
    /// Management of a Windows host.
    /// </summary>
    public interface IEvveVexManagementService : IHostService
    {
    }

    /// <summary>
    /// Management of a Windows host over WMI.
    /// </summary>
    public class EvveVexManagementService : HostService, IEvveVexManagementService
    {
        /// <summary>
        /// Connects to a host with the given account.
        /// </summary>
        /// <param name="server">Host name or address.</param>
        /// <param name="user">User name; null for the current account.</param>
        /// <param name="password">Password of <paramref name="user"/>.</param>
        public EvveVexManagementService(string server, string user, SecureString password)
            : base(server, user, password)
        {
        }
    }
}
