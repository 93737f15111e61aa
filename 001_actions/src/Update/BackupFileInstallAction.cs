/*
 * Copies the file resolved by GetFullFilePath to a backup beside it. The copy runs through
 * ImpersonateRunInstallAction under the action's credentials and overwrites any earlier backup.
 * Errors are logged and rethrown, so State is set to Successful only after the copy has returned.
 */
using System;
using System.IO;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.Update
{
	public class BackupFileInstallAction : ExecutiveFileInstallAction<RemoteActionResult>
	{
		/// <summary>
		/// {0} receives the file name only, so app.config is copied to app.config_sdw_update_backup
		/// in the same directory.
		/// </summary>
		public const string BackupFormat = "{0}_sdw_update_backup";

		public override RemoteActionResult Execute()
		{
			RemoteActionResult result = base.Execute() ?? new RemoteActionResult();
			try
			{
				var file_info = new FileInfo(GetFullFilePath());

				System.Action installer = () =>
				{
					file_info.CopyTo(Path.Combine(file_info.DirectoryName, String.Format(BackupFileInstallAction.BackupFormat, file_info.Name)), true);
				};

				new ImpersonateRunInstallAction
				{
					Delegate = installer,
					Credential = this.Credential
				}.Execute();
			}
			catch (Exception ex)
			{
				Common.Logging.DeploymentLog.Write(ex);
				throw;
			}

			result.State = ResultState.Successful;
			return result;
		}
    }
}
