using System;

using EvveVex.Integrations.Common.Management;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	/// <summary>
	/// Class that checks if a Windows service is started.
	/// </summary>
	public class WinServiceStartedPrerequisiteResult : ManagementPrerequisiteResult
	{
	}

	/// <summary>
	/// Class that checks if a Windows service is started.
	/// </summary>
	public class WinServiceStartedPrerequisite : ManagementPrerequisite<WinServiceStartedPrerequisiteResult>
	{
		/// <summary>
		/// Gets or sets the name of the service.
		/// </summary>
		/// <value>
		/// The name of the service.
		/// </value>
		public string ServiceName { get; set; }

		/// <summary>
		/// Validates the parameters.
		/// </summary>
		/// <returns></returns>
		public override bool ValidateParameters()
		{
			bool result = base.ValidateParameters();

			try
			{
				// This only rejects a blank or whitespace-only name; the host is not contacted
				// here.
				if (string.IsNullOrWhiteSpace(ServiceName))
				{
					throw new ActionParameterException("Parameter: ServiceName");
				}
			}
			catch (Exception ex)
			{
				//Log the exception with deployment log
				DeploymentLog.Write(ex);
				throw;
			}

			return result;
		}

		/// <summary>
		/// Executes this instance.
		/// </summary>
		public override WinServiceStartedPrerequisiteResult Execute()
		{
			WinServiceStartedPrerequisiteResult result = base.Execute() ?? new WinServiceStartedPrerequisiteResult();

			try
			{
				// Get service provider
				IHostService hs = ManagementProxy.Connect(ComputerName, Credential);

				// check if service is running
				if (hs.GetWinService(ServiceName).Started)
				{
					// Only a started service passes; a stopped one leaves the state as the base
					// set it. Lookup failures on the host are logged and rethrown, not reported as
					// a failed check.
					result.State = ResultState.Passed;
				}
			}
			catch (Exception ex)
			{
				//Log the exception with deployment log
				DeploymentLog.Write(ex);
				throw;
			}

			return result;
		}
	}
}
