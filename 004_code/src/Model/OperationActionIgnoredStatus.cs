namespace EvveVex.SmartDeployment.Engine.Model
{
	/// <summary>
	/// Whether a failed operation action was ignored by the user.
	/// </summary>
	public enum OperationActionIgnoredStatus
	{
		NonIgnored,
		Ignored
	}
}
