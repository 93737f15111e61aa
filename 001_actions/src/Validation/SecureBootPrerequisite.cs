/*
 * Connects to the management service on the target computer and compares its reported Secure Boot
 * state with the required Enabled value.
 */
using System;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	public class SecureBootPrerequisiteResult: ManagementPrerequisiteResult
	{
	}

	public class SecureBootPrerequisite: ManagementPrerequisite<SecureBootPrerequisiteResult>
	{
		public bool Enabled { get; set; }

		public override SecureBootPrerequisiteResult Execute()
		{
			var result = base.Execute() ?? new SecureBootPrerequisiteResult();
			try
			{
				var service = ManagementProxy.Connect(ComputerName, Credential);
				// Unlike most checks here, a mismatch explicitly sets Blocker; an Enabled value of
				// false passes only on machines with Secure Boot off.
				result.State = service.SecureBootEnabled == Enabled ? ResultState.Validated : ResultState.Blocker;
			}
			catch (Exception exc)
			{
				DeploymentLog.Write(exc);
				throw;
			}
			return result;
		}
	}
}
