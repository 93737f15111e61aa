using System.ComponentModel;

namespace EvveVex.SmartDeployment.Templates.ProxmoxGuestOS
{
    /// <summary>
    /// What the Proxmox wizard is run for.
    /// </summary>
    public enum ProxmoxGuestOsConfigurationScenario
    {
        /// <summary>
        /// Deploy storage server VMs on the cluster.
        /// </summary>
        Deploy = 0,

        /// <summary>
        /// Download the installation files only.
        /// </summary>
        DownloadStandalone = 1,

        // Other names the wizard uses for the deployment.
        DeployGuestOS = Deploy,
        DeployNewCluster = Deploy
    }

    /// <summary>
    /// The role of a network of the storage server VMs.
    /// </summary>
    public enum NetworkType
    {
        [Description("None")]
        None,

        [Description("Management")]
        Management,

        [Description("iSCSI Target")]
        Target,

        [Description("NAT")]
        NAT,

        [Description("Isolated")]
        Isolated
    }

    /// <summary>
    /// What the deployment does with a configured item.
    /// </summary>
    public enum ConfigurationOperation
    {
        /// <summary>
        /// The item exists on the host; leave it.
        /// </summary>
        Existing,

        /// <summary>
        /// The item is created or set by the deployment.
        /// </summary>
        Set
    }
}
