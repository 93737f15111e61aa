/*
 * Declares a management prerequisite result that carries an ActualProcess string array in addition
 * to the inherited result state.
 */
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	public class RunningProcessResult : ManagementPrerequisiteResult
	{
		public string[] ActualProcess { get; set; }
	}
}
