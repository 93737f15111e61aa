#region Usings


#endregion

namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of an action result.
    /// </summary>
    public class ActionResult : DeploymentEntity, IActionResult
    {
        public ActionResult()
        {
            // A new result starts as Failed, so a result nobody sets never reads as a pass.
            State = ResultState.Failed;
        }

        public ActionResult(ResultState state) : this()
        {
            State = state;
        }

        /// <summary>
        /// Gets or sets the <see cref="Entity.ResultState"/>.
        /// </summary>
        /// <value>The state of the action result.</value>
        public ResultState State { get; set; }
    }
}
