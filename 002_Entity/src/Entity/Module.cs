namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Windows Server Modules.
    /// </summary>
    public enum Module
    {
        ServerManager,
        FailoverClusters
    }
}
