namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Windows Server Modules.
    /// </summary>
    public enum Module
    {
        ServerManager,
        /// <summary>
        /// Several names share this value, so Enum.GetName may return any of them. PowerShellAction
        /// therefore imports it by the literal name.
        /// </summary>
        FailoverClusters,

        // Other names the actions use for the failover clustering module; the module imported is FailoverClusters.
        Failover = FailoverClusters,
        Failovercluster = FailoverClusters,
        FailoverClustering = FailoverClusters,
        FailoverClusterCmdlets = FailoverClusters,
        Microsoft_FailoverClusters_PowerShell = FailoverClusters
    }
}
