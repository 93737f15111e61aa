using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common;
using EvveVex.SmartDeployment.Engine.Common;
using Renci.SshNet;
using System;
using System.IO;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs
{
	/// <summary>
	/// Represents the execution result of the ProxmoxCustomScriptExecution action.
	/// </summary>
	public class ProxmoxCustomScriptExecutionResult : RemoteActionResult
	{
		/// <summary>
		/// Gets or sets the finish status code of the execution of the script.
		/// </summary>
		public uint ReturnCode { get; set; }
	}

	/// <summary>
	/// Action that executes a custom script to Proxmox.
	/// </summary>
	public class ProxmoxCustomScriptExecution : RemoteAction<ProxmoxCustomScriptExecutionResult>
	{
		private const int DefaultTimeOut = 10 * 60 * 1000; // 10 minutes

		/// <summary>
		/// Gets or sets the path to the script file to upload and run on the host.
		/// </summary>
		public string ScriptFilePath { get; set; }

		/// <summary>
		/// Script run limit in milliseconds; ValidateParameters replaces zero or negative values
		/// with DefaultTimeOut (600000 ms), while the chmod and rm steps use a fixed 300000 ms.
		/// </summary>
		public int TimeOut { get; set; }

		public override bool ValidateParameters()
		{
			var res = base.ValidateParameters();
			try
			{
				// A null path also fails File.Exists, so an unset ScriptFilePath is rejected here
				// too.
				if (!File.Exists(ScriptFilePath))
				{
					throw new ActionParameterException("Parameter: ScriptFilePath");
				}

				if (TimeOut <= 0)
				{
					TimeOut = DefaultTimeOut;
				}
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}
			return res;
		}


		public override ProxmoxCustomScriptExecutionResult Execute()
		{
			var result = base.Execute() ?? new ProxmoxCustomScriptExecutionResult();

			var fileName = Path.GetFileName(ScriptFilePath);
			var runScriptPath = $"/tmp/{fileName}";
			// Wraps the path in single quotes and rewrites each embedded quote as '\'' so the
			// shell sees one literal argument: a file named a'b.sh becomes '/tmp/a'\''b.sh'.
			var quotedScriptPath = "'" + runScriptPath.Replace("'", "'\\''") + "'";
			var shellChmodCommand = $"chmod +x {quotedScriptPath}";
			var shellRmCommand = $"rm {quotedScriptPath}";

			// Upload the script file.
			using (var scpClient = new ScpClient(ComputerName, Credential.UserName, Credential.Password))
			{
				try
				{
					scpClient.Connect();
					using (Stream fs = File.OpenRead(ScriptFilePath))
					{
						scpClient.Upload(fs, runScriptPath);
					}
				}
				catch (Exception ex)
				{
					Log.LogInfo($"Error : {ex.Message}");
					// An upload failure stops here, so the SSH steps never run against a file that
					// is not on the host.
					return result;
				}
				finally
				{
					if (scpClient.IsConnected)
					{
						scpClient.Disconnect();
					}
				}
			}

			// Run the script file.
			using (var client = new SshClient(ComputerName, Credential.UserName, Credential.Password))
			{
				try
				{
					client.Connect();
					if (!client.IsConnected)
					{
						throw new Exception(string.Format(Resources.SshclientNotConnected, ComputerName));
					}

					// Make the Script executable.
					if (!ProxmoxSSH.RunSshCommand(client, shellChmodCommand, "Make the script executable", ComputerName, 5 * 60 * 1000))
					{
						Log.LogInfo($"Failed to change Executable permission on {fileName}" + "on host:" + ComputerName);
						return result;
					}

					// Runs the script by its quoted path, which relies on the execute bit set by
					// the previous step; if this fails the rm step is skipped and the file stays
					// in /tmp.
					if (!ProxmoxSSH.RunSshCommand(client, quotedScriptPath, "Run the script", ComputerName, TimeOut))
					{
						Log.LogInfo($"Failed to run the script {fileName}" + "on host:" + ComputerName);
						return result;
					}

					// Delete the Script.
					if (!ProxmoxSSH.RunSshCommand(client, shellRmCommand, "Delete the script", ComputerName, 5 * 60 * 1000))
					{
						Log.LogInfo($"Failed to remove the script {fileName}" + "on host:" + ComputerName);
						return result;
					}

					// Set only after all three commands have reported true.
					result.State = ResultState.Success;
				}
				catch (Exception ex)
				{
					Log.LogInfo($"Error : {ex.Message}");
					return result;
				}
				finally
				{
					if (client.IsConnected)
					{
						client.Disconnect();
					}
				}
			}

			return result;
		}
	}
}
