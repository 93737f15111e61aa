namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a VIM prerequisite result.
    /// </summary>
    public class VimPrerequisiteResult : PrerequisiteResult, IVimPrerequisiteResult
    {
        /// <summary>
        /// Starts as Failed, set by the ActionResult constructor.
        /// </summary>
        public VimPrerequisiteResult()
        {
        }
    }
}
