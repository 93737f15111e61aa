#region Usings


#endregion

namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Non-generic form that fixes the result type to IPowerShellActionResult. Location names the
    /// script to run.
    /// </summary>
    public interface IPowerShellAction : IPowerShellAction<IPowerShellActionResult>
    {
    }

    /// <summary>
    /// Representation of a power shell action.
    /// </summary>
    public interface IPowerShellAction<out TResultType> : IAction<TResultType> where TResultType : IPowerShellActionResult
    {
        /// <summary>
        /// Gets or sets the power shell script location.
        /// </summary>
        string Location { get; set; }
    }
}
