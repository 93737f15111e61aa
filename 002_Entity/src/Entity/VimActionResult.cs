namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a VIM action result.
    /// </summary>
    public class VimActionResult : ActionResult, IVimActionResult
    {
        /// <summary>
        /// Starts as Failed, set by the ActionResult constructor.
        /// </summary>
        public VimActionResult()
        {
        }
    }
}
