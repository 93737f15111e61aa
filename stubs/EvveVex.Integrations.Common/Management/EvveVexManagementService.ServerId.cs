// Stand-in for EvveVex.Integrations.Common.Management.EvveVexManagementService (maker's shared library): the members
// the storage server family calls, the host connected with the current account and the id of its storage server.
using System;

namespace EvveVex.Integrations.Common.Management
{
    public partial class EvveVexManagementService
    {
        /// <summary>
        /// Connects to a host with the account the caller runs as.
        /// </summary>
        /// <param name="server">Host name or address.</param>
        public EvveVexManagementService(string server)
            : this(server, null, null)
        {
        }

        /// <summary>
        /// Gets the id of the host's storage server in its server group (value ServerId of
        /// HKLM\SOFTWARE\Evvevex\Executive), null when the host has none.
        /// </summary>
        public Guid? ServerId
        {
            get
            {
                Guid id;
                return Guid.TryParse(ReadString(ExecutiveKey, "ServerId"), out id) ? id : (Guid?)null;
            }
        }
    }
}
