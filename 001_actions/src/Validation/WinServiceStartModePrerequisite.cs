/*
 * Reads a Windows service through the management proxy and succeeds when its start mode equals
 * StartMode; the actual mode is returned either way, so callers can report a mismatch.
 */
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;
using System;
using System.ServiceProcess;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	/// <summary>
	/// Returns the result for a WinServiceStartModePrerequisite.
	/// </summary>
	public class WinServiceStartModePrerequisiteResult : ManagementPrerequisiteResult
	{
		public ServiceStartMode ActualStartMode { get; set; }
	}

	/// <summary>
	/// Action that evaluates if a given Windows Service has the desired <see cref="ServiceStartMode"/> from WMI.
	/// </summary>
	public class WinServiceStartModePrerequisite : ManagementPrerequisite<WinServiceStartModePrerequisiteResult>
	{
		public string ServiceName { get; set; }
		/// <summary>
		/// If never set, this keeps the enum's zero value, ServiceStartMode.Boot.
		/// </summary>
		public ServiceStartMode StartMode { get; set; }

		public override bool ValidateParameters()
		{
			var res = base.ValidateParameters();
			try
			{
				if (string.IsNullOrWhiteSpace(ServiceName))
				{
					throw new ActionParameterException("Parameter: ServiceName");
				}
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}
			return res;
		}

		public override WinServiceStartModePrerequisiteResult Execute()
		{
			var result = base.Execute() ?? new WinServiceStartModePrerequisiteResult();

			try
			{
				var selectedServ = ManagementProxy.Connect(ComputerName, Credential).GetWinService(ServiceName);
				// Recorded before the comparison, so ActualStartMode is filled in whether or not
				// the check passes; errors from the connection or lookup are logged and rethrown.
				result.ActualStartMode = selectedServ.StartMode;
				if (selectedServ.StartMode == StartMode)
				{
					result.State = ResultState.Success;
				}
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}
			return result;
		}
	}
}
