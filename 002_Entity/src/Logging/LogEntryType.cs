namespace EvveVex.SmartDeployment.Common.Logging
{
    /// <summary>
    /// Log entry type.
    /// </summary>
    public enum LogEntryType
    {
        /// <summary>
        /// The values 1, 2 and 4 are powers of two, so each one maps to a single bit.
        /// </summary>
        Error = 1,
        Warning = 2,
        Information = 4
    }
}
