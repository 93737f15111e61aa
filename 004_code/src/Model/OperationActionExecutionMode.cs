namespace EvveVex.SmartDeployment.Engine.Model
{
	/// <summary>
	/// Execution mode of an operation action (stored with the action; no mode is named by the code).
	/// </summary>
	public enum OperationActionExecutionMode
	{
	}
}
