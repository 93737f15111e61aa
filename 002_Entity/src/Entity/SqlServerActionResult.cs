namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a sql server action result.
    /// </summary>
    public class SqlServerActionResult : ActionResult, ISqlServerActionResult
    {
        /// <summary>
        /// Starts as Failed, set by the ActionResult constructor.
        /// </summary>
        public SqlServerActionResult()
        {
        }
    }
}
