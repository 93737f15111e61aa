using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using EvveVex.SmartDeployment.Common.Logging;
using ProxmoxVE;
using Renci.SshNet;
using Renci.SshNet.Common;
using Task = System.Threading.Tasks.Task;
using EvveVex.SmartDeployment.Engine.Common;
using System.Text.RegularExpressions;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common
{
	public class ProxmoxSSH
	{
		/// <summary>
		/// Removes terminal escape sequences so that logged output is plain text. Null or empty
		/// input is returned unchanged.
		/// </summary>
		public static string RemoveAnsiCodes(string text)
		{
			if (string.IsNullOrEmpty(text))
				return text;

			// Strips out ESC[ ... sequences
			return Regex.Replace(text, @"\x1B\[[^@-~]*[@-~]", string.Empty);
		}

		/// <summary>
		/// Allows the caller to run a command via Renci.SSH.SshClient
		/// </summary>
		/// <param name="sshClient">Object containing the initialised ssh client</param>
		/// <param name="commandText">Object containing the string of the command to run.</param>
		/// <param name="commandDescription">Object containing the description of what the command is being run for, for reporting purposes</param>
		/// <returns>Returns a boolean value as to whether or not the command returned an ExitCode of 0</returns>
		public static bool RunSshCommand(SshClient sshClient, string commandText, string commandDescription, string ComputerName, int timeout = 300000)
		{
			try
			{
				// A disconnected client returns false without logging anything.
				if (!sshClient.IsConnected)
				{
					return false;
				}

				// Create and execute command
				SshCommand command = sshClient.CreateCommand(commandText);
				// timeout is in milliseconds, so the default of 300000 is five minutes.
				command.CommandTimeout = TimeSpan.FromMilliseconds(timeout);
				command.Execute();

				string result = RemoveAnsiCodes(command.Result);
				string error = RemoveAnsiCodes(command.Error);
				// If no exit status came back, Value throws, and the catch below turns that into
				// false.
				int exitCode = command.ExitStatus.Value;

				if (exitCode == 0)
				{
					Log.LogInfo($"'{commandDescription}' has run successfully on {ComputerName} with the output of:\n{result}");
					return true;
				}

				Log.LogInfo($"'{commandDescription}' has failed to run on {ComputerName} with the exitcode: {exitCode} and error of:\n{error}");
				return false;
			}
			catch (Exception ex)
			{
				// Any exception, including a command timeout, is logged at info level and returned
				// as false.
				Log.LogInfo($"{commandDescription} has failed on {ComputerName} with the  message: {ex.Message}");
				return false;
			}
		}

		/// <summary>
		/// Returns the command's output whatever the exit status. On an exception it returns a
		/// fixed error string instead of throwing.
		/// </summary>
		public static string RunSshCommand(SshClient sshClient, string commandText, string commandDescription, bool returnResult)
		{
			try
			{
				SshCommand command = sshClient.CreateCommand(commandText);
				return command.Execute().ToString();
			}
			catch (System.Exception ex)
			{
				Log.LogInfo($"Exception while trying to {commandDescription}: {ex.Message}\n");
				return "ERROR in running SSH command";
			}
		}
	}
}
