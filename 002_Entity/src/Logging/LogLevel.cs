namespace EvveVex.SmartDeployment.Common.Logging
{
    /// <summary>
    /// Log entry level.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// All is 0, so an unset level means All.
        /// </summary>
        All,
        Error
    }
}
