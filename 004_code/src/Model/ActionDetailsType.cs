namespace EvveVex.SmartDeployment.Engine.Model
{
	/// <summary>
	/// Kind of the details of an action's execution.
	/// </summary>
	public enum ActionDetailsType
	{
		Text
	}
}
