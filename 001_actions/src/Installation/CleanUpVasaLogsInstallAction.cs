/*
 * Deletes installer log files from a remote machine's Windows temp folder, running under the
 * action's credentials through ImpersonateRunInstallAction. It walks every file below that folder
 * and deletes each one whose full path matches the regex. A file that cannot be deleted is
 * skipped, and any other exception is only logged, so the action reports Success even when the
 * cleanup did nothing.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EvveVex.Integrations.Common.Core;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
	/// <summary>
	///     Provides VASA del log installation action result.
	/// </summary>
	public class CleanUpVasaLogsResult : RemoteActionResult
	{
	}

	/// <summary>
	///     Provides VASA del log installation action.
	/// </summary>
	public class CleanUpVasaLogsInstallAction : RemoteAction<CleanUpVasaLogsResult>
	{
		private const string logsDirectory = @"C:\Windows\Temp\";
		private const string folderFormat = @"vdw_ivvol-.*";
		private const string logNameFormat = @"vvolinstall[.]txt";
		/// <summary>
		/// The path must contain a folder name starting with "vdw_ivvol-", then a backslash, then
		/// "vvolinstall.txt", where [.] is a literal dot. The match is not anchored, so a path such
		/// as ...\vdw_ivvol-7\vvolinstall.txt matches wherever it appears in the tree.
		/// </summary>
		private string pattern = @".*" + folderFormat + @"[\\]" + logNameFormat;

		/// <summary>
		///     Executes action.
		/// </summary>
		/// <returns>Returns action result.</returns>
		public override CleanUpVasaLogsResult Execute()
		{
			var response = base.Execute() ?? new CleanUpVasaLogsResult();

			try
			{
				System.Action action = () =>
				{
					// ToAdminShare turns the local temp path into a path on ComputerName, so the
					// directory can be listed from the machine running the action.
					var logsdirectoryPath = new Uri(logsDirectory).ToAdminShare(ComputerName);

					if (Directory.Exists(logsdirectoryPath.LocalPath))
					{
						var files = Directory.GetFiles(logsdirectoryPath.LocalPath, "*.*", SearchOption.AllDirectories).ToList();
						foreach (var file in files)
						{
							if (Regex.Match(file, pattern).Success)
							{
								try
								{
									// Errors are ignored per file, so one locked log does not stop
									// the remaining deletions.
									File.Delete(file);
								}
								catch
								{
								}
							}
						}
					}
				};

				var impersonateRunInstallAction = new ImpersonateRunInstallAction()
				{
					Delegate = action,
					Credential = Credential,
				};

				// The lambda above runs only here, inside the impersonation set up with
				// Credential.
				impersonateRunInstallAction.Execute();
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
			}

			response.State = ResultState.Success;
			return response;
		}
	}
}
