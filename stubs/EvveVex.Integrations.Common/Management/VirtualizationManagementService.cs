// Stand-in for EvveVex.Integrations.Common.Management.VirtualizationManagementService (maker's shared library):
// Hyper-V management over WMI (root\virtualization\v2) with the real System.Management.
using System;
using EvveVex.Integrations.Common.Management.root.CIMV2;
using System.Security;

namespace EvveVex.Integrations.Common.Management
{
    /// <summary>
    /// Management of a Hyper-V host.
    /// </summary>
    public interface IVirtualizationManagementService : IManagementService
    {
    }

    /// <summary>
    /// Management of a Hyper-V host over WMI.
    /// </summary>
    public class VirtualizationManagementService : ManagementService, IVirtualizationManagementService
    {
        /// <summary>
        /// Connects to a Hyper-V host with the given account.
        /// </summary>
        public VirtualizationManagementService(string server, string user, SecureString password)
            : base(server, user, password, @"root\virtualization\v2")
        {
        }
    }
}
