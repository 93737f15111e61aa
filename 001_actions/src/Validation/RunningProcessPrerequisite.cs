using System;
using System.Linq;
using EvveVex.Integrations.Common.Management;
using EvveVex.Integrations.Common.Management.root.CIMV2;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	/// <summary>
	/// Class that checks for running processes.
	/// </summary>
	public class RunningProcessPrerequisite : ManagementPrerequisite<RunningProcessResult>
	{
		/// <summary>
		/// Gets or sets the process(es) to look for.
		/// </summary>
		/// <value>
		/// The process(es).
		/// </value>
		public string[] Process { get; set; }

		/// <summary>
		/// Validates the parameters.
		/// </summary>
		/// <returns></returns>
		public override bool ValidateParameters()
		{
			// The base validation runs first and its result is returned; a missing or empty
			// Process list is not reported as false but thrown after being logged.
			bool result = base.ValidateParameters();

			try
			{
				if (Process == null || Process.Length == 0)
				{
					throw new ActionParameterException("Parameter: Process");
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
		/// <returns></returns>
		public override RunningProcessResult Execute()
		{
			RunningProcessResult result = base.Execute() ?? new RunningProcessResult();

			try
			{
				// Get management service
				IManagementService manager = ManagementProxy.Connect(ComputerName, Credential);

				// Get running processes
				string[] procs = (from p in manager.GetInstances<Win32_Process>()
								  select p.Name).ToArray();

				// Intersect
				if ((from p in procs.Intersect(Process, StringComparer.OrdinalIgnoreCase)
					 select p).ToArray().Length ==
					(from p in Process.Distinct(StringComparer.OrdinalIgnoreCase)
					 select p).Count())
				{
					// Passes only when every distinct requested name is running, compared
					// case-insensitively. Intersect already yields distinct names, so duplicates
					// in Process count once: {"a.exe", "A.EXE", "b.exe"} needs 2 matches.
					result.State = ResultState.Passed;
				}

				// All running process names are returned even when the check fails, so the caller
				// can show what was found.
				result.ActualProcess = procs;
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
