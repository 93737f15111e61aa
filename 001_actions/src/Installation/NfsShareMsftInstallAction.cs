/*
 * Creates an NFS share through WMI on the cluster node that currently owns the share's path,
 * unless a share with the same Name and Path already exists. It gets the node from the base
 * GetPathActiveNode and connects to the NFS namespace there, adding credentials only when a user
 * name is set. It queries MSFT_NfsShare and calls MSFT_NfsServerTasks.CreateShare only when
 * nothing matched.
 */
using System;
using System.Management;
using EvveVex.SmartDeployment.Common.Attributes;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation {

	/// <summary>
	/// Install-NfsShare <see cref="https://docs.microsoft.com/en-us/previous-versions/windows/desktop/nfs/nfssharetask-createshare" />
	/// </summary>
	public class NfsShareMsftInstallAction : __NfsShareInstallAction {

		public override NfsShareInstallResult Execute() {
			NfsShareInstallResult result = base.Execute() ?? new NfsShareInstallResult();
			ConnectionOptions opts = new ConnectionOptions();
			if(Credential != null && !String.IsNullOrWhiteSpace(Credential.UserName)) {
				opts.Username = Credential.UserName;
				opts.Password = Credential.Password;
			}

			string nodeName = this.GetPathActiveNode();
			string path = String.Format(@"\\{0}\root\Microsoft\Windows\NFS", nodeName);
			try {
				ManagementScope scope = new ManagementScope(path, opts);
				scope.Connect();

				bool exists;
				using(ManagementObjectSearcher requestShares = new ManagementObjectSearcher(
					scope, new SelectQuery("MSFT_NfsShare", String.Format("Name = '{0}' AND Path = '{1}'", EscapeWql(Name), EscapeWql(Path))))) {
					using(ManagementObjectCollection results = requestShares.Get()) {
						exists = results.Count > 0;
					}
				}
				if(!exists) {
					using(ManagementClass sharesClass = new ManagementClass(scope, new ManagementPath("MSFT_NfsServerTasks"), null)) {
						ManagementBaseObject createShareParams = sharesClass.GetMethodParameters("CreateShare");
						createShareParams["Name"] = Name;
						createShareParams["Path"] = Path;
						ManagementBaseObject createRetVal = sharesClass.InvokeMethod("CreateShare", createShareParams, null);
						// A missing result or any ReturnValue other than 0 counts as failure. The
						// message carries the returned code, or the Unknown resource when no
						// result came back.
						if(createRetVal == null || !createRetVal["ReturnValue"].Equals((uint)0)) {
							throw new ReturnValueException(String.Format(EvveVex.SmartDeployment.Actions.Properties.Resources.ReturnValueException, @"MSFT_NfsServerTasks.CreateShare", createRetVal != null ? createRetVal["ReturnValue"] : EvveVex.SmartDeployment.Actions.Properties.Resources.Unknown));
						}
					}
				}
			}
			catch(Exception e) {
				DeploymentLog.Write(e);
				throw;
			}

			result.State = Common.Entity.ResultState.Completed;
			return result;
		}

		/// <summary>
		/// Lets Name and Path sit inside the single-quoted WQL literals by doubling backslashes and
		/// escaping quotes, so C:\ex\a'b becomes C:\\ex\\a\'b. Null stays null.
		/// </summary>
		private static string EscapeWql(string value) {
			if(value == null) {
				return null;
			}
			return value.Replace(@"\", @"\\").Replace("'", @"\'");
		}
	}
}
