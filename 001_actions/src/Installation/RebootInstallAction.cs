/*
 * Reboots a remote Windows machine through WMI and, unless NotWaitUntilBoot is set, waits for it
 * to come back. It reads LastBootUpTime from Win32_OperatingSystem and skips the reboot when the
 * machine already booted after SkipIfBootUpAfter. Otherwise it calls Win32ShutdownTracker, then
 * polls once a minute until LastBootUpTime changes or the time limit passes. TimeOut gets the
 * ten-minute default only when ValidateParameters has replaced a value of zero or less.
 */
using System;
using System.Management;
using System.Threading;
using EvveVex.SmartDeployment.Common.Attributes;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation {

	public class RebootInstallResult : RemoteActionResult {
		public bool Skipped { get; set; }
	}

	public class RebootInstallAction : RemoteAction<RebootInstallResult> {

		private const int DefaultTimeOut = 10 * 1000 * 60; //10 Minutes

		private const int DefaultPingInteval = 60 * 1000; //1 Minutes

		private const int DefaultRebootTimeOut = 30 * 1000; //30 Seconds

		public int TimeOut { get; set; }

		/// <summary>
		/// The default DateTime.MinValue turns the skip check off.
		/// </summary>
		public DateTime SkipIfBootUpAfter { get; set; }

		/// <summary>
		/// When true, the reboot is requested and Execute returns Completed without polling.
		/// </summary>
		public bool NotWaitUntilBoot { get; set; }

		public override bool ValidateParameters() {
			bool result = base.ValidateParameters();
			try {
				if(TimeOut <= 0) {
					TimeOut = DefaultTimeOut;
				}
			}
			catch(Exception e) {
				DeploymentLog.Write(e);
				throw;
			}
			return result;
		}

		public override RebootInstallResult Execute() {
			RebootInstallResult result = base.Execute() ?? new RebootInstallResult();

			ConnectionOptions opts = new ConnectionOptions();
			if(Credential != null && !String.IsNullOrWhiteSpace(Credential.UserName)) {
				opts.Username = Credential.UserName;
				opts.Password = Credential.Password;
			}

			string path = String.Format(@"\\{0}\root\cimv2", ComputerName);

			try {
				ManagementScope scope = new ManagementScope(path, opts);
				scope.Connect();

				DateTime bootUpTime, utcBootUpTime;
				using(ManagementObject osObject = new ManagementObject(scope, new ManagementPath(@"Win32_OperatingSystem=@"), null)) {
					osObject.Get();
					bootUpTime = ManagementDateTimeConverter.ToDateTime((string)osObject[@"LastBootUpTime"]);
					// A boot time later than SkipIfBootUpAfter means the machine has already
					// restarted since then, so the result is Skipped and Completed with no reboot.
					if(SkipIfBootUpAfter != DateTime.MinValue && SkipIfBootUpAfter < bootUpTime) {
						result.Skipped = true;
						result.State = ResultState.Completed;
						return result;
					}
					ManagementBaseObject shutdownTrackerParams = osObject.GetMethodParameters(@"Win32ShutdownTracker");
					// WMI takes the delay in seconds, so 30000 ms becomes 30.
					shutdownTrackerParams[@"Timeout"] = (uint)TimeSpan.FromMilliseconds(RebootInstallAction.DefaultRebootTimeOut).TotalSeconds;
					shutdownTrackerParams[@"Comment"] = this.GetType().FullName;
					shutdownTrackerParams[@"Flags"] = 6;
					shutdownTrackerParams[@"ReasonCode"] = (0x80000000 | 0x40000 | 2);
					ManagementBaseObject shutdownRetVal = osObject.InvokeMethod(@"Win32ShutdownTracker", shutdownTrackerParams, null);
					if(shutdownRetVal == null || !shutdownRetVal["ReturnValue"].Equals((uint)0)) {
						throw new ReturnValueException(String.Format(EvveVex.SmartDeployment.Actions.Properties.Resources.ReturnValueException, @"Win32_OperatingSystem.Win32ShutdownTracker", shutdownRetVal != null ? shutdownRetVal["ReturnValue"] : EvveVex.SmartDeployment.Actions.Properties.Resources.Unknown));
					}
				}
				DateTime startTime = DateTime.Now;
				// The wait limit adds the 30-second reboot delay to TimeOut: with the default,
				// 600000 + 30000 = 630000 ms.
				int timeOut = TimeOut + RebootInstallAction.DefaultRebootTimeOut;
				bool booted = NotWaitUntilBoot;
				while(!booted) {
					// The sleep comes before each check, so the machine is first queried a minute
					// after the shutdown request.
					Thread.Sleep(TimeSpan.FromMilliseconds(RebootInstallAction.DefaultPingInteval));
					try {
						ManagementScope checkScope = new ManagementScope(path, opts);
						checkScope.Connect();

						using(ManagementObject osObject = new ManagementObject(checkScope, new ManagementPath(@"Win32_OperatingSystem=@"), null)) {
							osObject.Get();
							utcBootUpTime = ManagementDateTimeConverter.ToDateTime((string)osObject[@"LastBootUpTime"]);
							// Any change in LastBootUpTime counts as a finished reboot. Connection
							// errors while the machine is down are logged as warnings and the loop
							// continues.
							if(bootUpTime != utcBootUpTime) {
								booted = true;
							}
						}
					}
					catch(Exception e) {
						DeploymentLog.Write(e.Message, LogEntryType.Warning);
					}
					if(DateTime.Now - startTime > TimeSpan.FromMilliseconds(timeOut)) {
						break;
					}
				}
				// Reaching the limit without a changed boot time raises TimeoutException, which
				// the outer handler logs and rethrows.
				if(!booted) {
					throw new TimeoutException();
				}
			}
			catch(Exception e) {
				DeploymentLog.Write(e);
				throw;
			}

			result.State = ResultState.Completed;
			return result;
		}
	}
}
