namespace EvveVex.SmartDeployment.Engine.Model
{
	/// <summary>
	/// Request an action method passes back to its caller.
	/// </summary>
	public enum ActionResultRequest
	{
		None
	}
}
