namespace EvveVex.SmartDeployment.Common.Vim
{
    /// <summary>
    /// Use this enum to specify API type for establishing connection.
    /// </summary> 
    public enum VimApiType
    {
        /// <summary>
        /// Values are implicit, so VirtualCenter is 0 and HostAgent is 1; reordering members
        /// changes them.
        /// </summary>
        VirtualCenter,
        HostAgent,
    }
}
