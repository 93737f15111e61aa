namespace EvveVex.SmartDeployment.Engine.Model
{
	/// <summary>
	/// Execution status of an operation action.
	/// </summary>
	public enum OperationActionStatus
	{
		NotRun,
		InProgress,
		Completed,

		// Other names the wizard uses for the same states.
		Pending = NotRun,
		Running = InProgress,
		Complete = Completed
	}
}
