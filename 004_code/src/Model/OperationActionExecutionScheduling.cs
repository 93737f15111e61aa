using System;

namespace EvveVex.SmartDeployment.Engine.Model
{
	/// <summary>
	/// When an operation action can be executed.
	/// </summary>
	[Flags]
	public enum OperationActionExecutionScheduling
	{
		Deferred = 1,
		Immediate = 2
	}
}
