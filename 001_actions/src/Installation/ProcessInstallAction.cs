using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using EvveVex.SmartDeployment.Common.Entity;
using System.Management;
using System.Threading;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Logging;
using Properties = EvveVex.SmartDeployment.Actions.Properties;

namespace EvveVex.SmartDeployment.Actions.Installation
{
	public class ProcessInstallAction : RemoteAction<ProcessInstallResult>
	{
		#region Settings

		private const Int32 DefaultTimeOut = 60*1000*10; // 600.000 = 10 min

		private const Int64 NullProcessId = -1;

		#endregion Settings

		private readonly Object _syncRoot = new Object();

		#region Constructor

		public ProcessInstallAction()
		{
			ThrowIfReturnNotNull = true;
		}

		#endregion Constructor

				// Quote the argument so that the the command line API will interpret any embbeded spaces correctly.
		internal static String EncodeQuotes(String value)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			Int32 c = 0;
			foreach (var ch in value)
			{
				if (ch == '"')
				{
					sb.Append(new String('\\', c * 2) + "\\\"");
					c = 0;
					continue;
				}
				if (ch == '\\')
				{
					++c;
					continue;
				}
				if (c > 0)
				{
					sb.Append(new String('\\', c));
					c = 0;
				}
				sb.Append(ch);
			}
			if (c > 0)
				sb.Append(new String('\\', c));

			return sb.ToString();
		}

		#region Public Properties

		public String CommandLine { get; set; }

		public String CurrentDirectory { get; set; }

		public ShowWindow ShowWindow { get; set; }

		#endregion Public Properties

		public Int32 TimeOut { get; set; }

		[Required]
		public Boolean ThrowIfReturnNotNull { get; set; }

		public override Boolean ValidateParameters()
		{
			var result = base.ValidateParameters();
			try
			{
				if (String.IsNullOrWhiteSpace(CommandLine))
					throw new ActionParameterException("Parameter: CommandLine");
				if (TimeOut <= 0)
					TimeOut = DefaultTimeOut;
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}
			return result;
		}

		public override ProcessInstallResult Execute()
		{
			var result = base.Execute() ?? new ProcessInstallResult();

			var options = new ConnectionOptions();
			if (Credential != null && !String.IsNullOrWhiteSpace(Credential.UserName))
			{
				// Username use a form like: DOMAIN\Administrator
				options.Username = Credential.UserName;
				options.Password = Credential.Password;
			}
			options.Authentication = AuthenticationLevel.PacketPrivacy;

			var scopePath = String.Format(@"\\{0}\root\cimv2", ComputerName);

			try
			{
				var scope = new ManagementScope(scopePath, options);

				scope.Connect();
				using (var _event = new ManualResetEvent(false))
				{
					using (var watcher = new SemiAsyncManagementEventWatcher(scope, new WqlEventQuery("Win32_ProcessStopTrace")))
					{
						Int64[] processId = { ProcessInstallAction.NullProcessId };

						watcher.SemiAsyncException += (sender, args) =>
							{
								_event.Set();
							};
						watcher.SemiAsyncEventArrived += (sender, args) =>
							{
								lock (_syncRoot)
								{
									if ((UInt32)args.SemiAsyncEvent["ProcessId"] == processId[0])
									{
										result.ReturnCode = (UInt32)args.SemiAsyncEvent["ExitStatus"];
										_event.Set();
									}
								}
							};
						watcher.SemiAsyncStart();

						var errors = new List<Exception>();
						try
						{
							lock (_syncRoot)
							{
								processId[0] = StartProcess(scope, CommandLine, CurrentDirectory);
							}
							if (!_event.WaitOne(TimeOut, false))
								throw new TimeoutException();
						}
						catch (Exception ex)
						{
							errors.Add(ex);
						}

						try
						{
							watcher.SemiAsyncStop();
						}
						catch (Exception ex)
						{
							errors.Add(ex);
						}

						if (errors.Count != 0)
						{
							try
							{
								if (processId[0] != ProcessInstallAction.NullProcessId)
									StopProcess(scope, processId[0]);
							}
							catch (Exception ex)
							{
								errors.Add(ex);
							}

							throw (errors.Count == 1) ? errors[0] : new AggregateException(errors);
						}
					}
				}

				if (result.ReturnCode != 0 && ThrowIfReturnNotNull)
					throw new ProcessExitCodeException(String.Format(Properties.Resources.ProcessExitCodeException, result.ReturnCode));
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}

			result.State = ResultState.PerformedSuccessful;
			return result;
		}

		private Int64 StartProcess(ManagementScope scope, String commandLine, String currentDirectory)
		{
			var process = new ManagementPath("Win32_Process");
			const Int32 ErrorModeCritical = 1;
			const Int32 PriorityClassNormal = 32;
			using (var classProcess = new ManagementClass(scope, process, null))
			{
				using (var classStartup = new ManagementClass(scope, new ManagementPath("Win32_ProcessStartup"), null))
				{
					// Use specific flags in process creation
					classStartup["ErrorMode"] = ErrorModeCritical;
					classStartup["PriorityClass"] = PriorityClassNormal;
					classStartup["ShowWindow"] = (UInt16)ShowWindow;

					// Add our input parameters
					var args = classProcess.GetMethodParameters("Create");
					args["CommandLine"] = commandLine;
					if (!String.IsNullOrWhiteSpace(currentDirectory))
						args["CurrentDirectory"] = currentDirectory;
					args["ProcessStartupInformation"] = classStartup;

					var outparams = classProcess.InvokeMethod("Create", args, null);
					if ((outparams == null) || (!outparams["ReturnValue"].Equals((UInt32)0)))
						throw new ReturnValueException(String.Format(Properties.Resources.ReturnValueException, "Win32_Process.Create", (outparams == null) ? Properties.Resources.Unknown : outparams["ReturnValue"]));

					return (UInt32)outparams["ProcessId"];
				}
			}
		}

		private static void StopProcess(ManagementScope scope, Int64 processId)
		{
			using (var query = new ManagementObjectSearcher(scope, new SelectQuery("Win32_Process", String.Format("ProcessId = {0}", processId))))
			{
				using (var results = query.Get())
				{
					const Int32 ForceTermination = 1;
					foreach (ManagementObject o in results.OfType<ManagementObject>())
					{
						// Add our input parameters
						var args = o.GetMethodParameters("Terminate");
						args["Reason"] = ForceTermination;
						var outparams = o.InvokeMethod("Terminate", args, null);
						if ((outparams == null) || (!outparams["ReturnValue"].Equals((UInt32)0)))
							throw new ReturnValueException(String.Format(Properties.Resources.ReturnValueException, "Win32_Process.Terminate", (outparams == null) ? Properties.Resources.Unknown : outparams["ReturnValue"]));
					}
				}
			}
		}
	}
}
