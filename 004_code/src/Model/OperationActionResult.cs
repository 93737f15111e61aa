namespace EvveVex.SmartDeployment.Engine.Model
{
	/// <summary>
	/// Result of an operation action's method.
	/// </summary>
	public enum OperationActionResult
	{
		None,
		Passed,
		Warning,
		Failed,
		Skipped,
		RebootRequested,
		AfterReboot,

		// Other name the wizard uses for the same outcome.
		Fail = Failed
	}
}
