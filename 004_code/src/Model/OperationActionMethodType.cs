namespace EvveVex.SmartDeployment.Engine.Model
{
	/// <summary>
	/// The methods an operation action is made of.
	/// </summary>
	public enum OperationActionMethodType
	{
		Main,
		PreCheck,
		PostCheck,
		AfterReboot
	}
}
