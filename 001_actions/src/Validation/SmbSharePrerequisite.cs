using System;
using System.Linq;
using System.Management;

using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	/// <summary>
	/// Result of the check for a shared network folder (aka share)
	/// </summary>
	public class SmbShareResult : ShareResult
	{
	}

	/// <summary>
	/// Prerequisite for a Share (SMB). Simple test if the share can be found on a remote host with specified name and path.
	/// </summary>
	public class SmbSharePrerequisite : SharePrerequisite<SmbShareResult>
	{
		/// <summary>
		/// Execute the check.
		/// </summary>
		public override SmbShareResult Execute()
		{
			SmbShareResult result = base.Execute() ?? new SmbShareResult();

			// Prepare the connection options
			ConnectionOptions con = new ConnectionOptions();
			if (Credential != null && !string.IsNullOrWhiteSpace(Credential.UserName))
			{
				con.Username = Credential.UserName;
				con.Password = Credential.Password;
			}

			// The WMI connection goes to the host returned for the active node, not to
			// ComputerName.
			string nodeName = GetPathActiveNode();
			string mgmtPath = $@"\\{nodeName}\root\cimv2";

			try
			{
				// Build the management scope and connect to it
				ManagementScope scope = new ManagementScope(mgmtPath, con);
				scope.Connect();

				// Build filter for path and name.
				// In case "Path" was also provided as a filter, pick the result where
				// both the name (semi-precise in WQL) and the specified path match.
				string filter = $@"Name LIKE '\\\\\\\\%\\{EscapeWql(Name)}' OR Path = '{EscapeWql(Path)}'";

				// Create the query to get share
				SelectQuery query = new SelectQuery("Win32_ClusterShare", filter);
				// Either condition may match, so a same-named share at another path or another
				// share at the same path can come back; such partial hits leave the state at
				// Warning.
				using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
				{
					using (ManagementObjectCollection col = searcher.Get())
					{
						foreach (ManagementObject mo in col.OfType<ManagementObject>())
						{
							using (mo)
							{
								string actualPath = (string)mo["Path"];
								string actualName = (string) mo["Name"];
								// Keeps the part after the last backslash, so "\\node\Data" gives
								// "Data"; a name with no backslash is kept whole.
								actualName = actualName.Substring(actualName.LastIndexOf('\\') + 1);

								// Found something
								result.State = ResultState.Warning;

								// Save the path
								result.ActualPath = actualPath;
								result.ActualName = (string) mo["Name"];

								// Try match name and path
								if (Path.Equals(actualPath, StringComparison.OrdinalIgnoreCase) &&
									Name.Equals(actualName, StringComparison.OrdinalIgnoreCase))
								{
									// Only a case-insensitive match on both name and path passes
									// and stops the search; otherwise the last object seen
									// supplies the actual values.
									result.State = ResultState.Passed;
									break;
								}
							}
						}
					}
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
		/// Escapes a value for use inside a quoted WQL string.
		/// </summary>
		private static string EscapeWql(string value)
		{
			// Backslashes are doubled before quotes are escaped, otherwise the backslash added
			// before a quote would be doubled too. Example: O'Brien becomes O\'Brien.
			return value?.Replace(@"\", @"\\").Replace("'", @"\'");
		}
	}
}
