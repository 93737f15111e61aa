namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a SQL Server prerequisite result.
    /// </summary>
    public class SqlServerPrerequisiteResult : PrerequisiteResult, ISqlServerPrerequisiteResult
    {
        /// <summary>
        /// Starts as Failed, set by the ActionResult constructor.
        /// </summary>
        public SqlServerPrerequisiteResult()
        {
        }
    }
}
