// Stand-in for EvveVex.Integrations.Common.Management.ServerComponent and InstallState (maker's shared library):
// the Windows Server roles and features that Smart Deployment checks and installs.
using System.ComponentModel;

namespace EvveVex.Integrations.Common.Management
{
    /// <summary>
    /// A Windows Server role or feature; the description is its Server Manager name.
    /// </summary>
    public enum ServerComponent
    {
        /// <summary>Multipath I/O.</summary>
        [Description("Multipath-IO")]
        MultipathIO,

        /// <summary>Failover clustering.</summary>
        [Description("Failover-Clustering")]
        FailoverClustering,

        /// <summary>Failover clustering PowerShell module.</summary>
        [Description("RSAT-Clustering-PowerShell")]
        FailoverClusteringPowerShell,

        /// <summary>Hyper-V.</summary>
        [Description("Hyper-V")]
        HyperV,

        /// <summary>Hyper-V PowerShell module.</summary>
        [Description("Hyper-V-PowerShell")]
        HyperVPowerShell,

        /// <summary>Server for NFS.</summary>
        [Description("FS-NFS-Service")]
        NfsService,

        /// <summary>Data deduplication.</summary>
        [Description("FS-Data-Deduplication")]
        DataDeduplication,

        /// <summary>.NET Framework 3.5.</summary>
        [Description("NET-Framework-Core")]
        NetFramework35
    }

    /// <summary>
    /// Install state of a server component (MSFT_ServerManagerServerComponent.InstallState).
    /// </summary>
    public enum InstallState
    {
        /// <summary>Available, not installed.</summary>
        Available = 0,

        /// <summary>Installed.</summary>
        Installed = 1,

        /// <summary>Install pending a restart.</summary>
        InstallPending = 2,

        /// <summary>Removed (payload not on the host).</summary>
        Removed = 3,

        /// <summary>Uninstall pending a restart.</summary>
        UninstallPending = 4
    }
}
