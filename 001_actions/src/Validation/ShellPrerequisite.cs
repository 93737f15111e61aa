using System;
using System.Linq;
using System.Management;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	/// <summary>
	/// Prerequisite result type for shell (PowerShell, etc.) version checks.
	/// </summary>
	public class ShellResult : RemotePrerequisiteResult
	{
		/// <summary>
		/// Construct
		/// </summary>
		public ShellResult()
		{
			Versions = new System.Collections.Generic.List<Version>();
		}

		/// <summary>
		/// Installed version or versions
		/// </summary>
		public System.Collections.Generic.IList<Version> Versions { get; set; }
	}

	/// <summary>
	/// Prerequisite to check for installed shell (currently only PowerShell is supported).
	/// </summary>
	public class ShellPrerequisite : RemotePrerequisite<ShellResult>
	{
		#region Constants

		// PowerShell
		/// <summary>
		/// Registry key for installed shells and features.
		/// </summary>
		protected const string PowerShell = "PowerShell";
		/// <summary>
		/// Registry subkey for Powershell version.
		/// </summary>
		protected const string PowerShellEngine = "PowerShellEngine";

		#endregion Constants

		/// <summary>
		/// Main entry point to execute the validation.
		/// </summary>
		/// <returns></returns>
		public override ShellResult Execute()
		{
			ShellResult result = base.Execute() ?? new ShellResult();

			// Prepare the connection options
			ConnectionOptions con = new ConnectionOptions();
			// Credentials are set only with a non-blank user name; otherwise the connection runs
			// as the current identity.
			if (Credential != null && !string.IsNullOrWhiteSpace(Credential.UserName))
			{
				con.Username = Credential.UserName;
				con.Password = Credential.Password;
			}

			string scope = $@"\\{ComputerName}\root\default:StdRegProv";

			try
			{
				// Build the management scope and connect to it
				ManagementScope mScope = new ManagementScope(scope, con)
				{
					Options =
						{
							Context =
								{
									{ "__ProviderArchitecture", 64 },
									{ "__RequiredArchitecture", true }
								}
						}
				};
				// The context asks the registry provider for the 64-bit view and requires it, so a
				// 32-bit caller reads the native SOFTWARE keys instead of the redirected ones.
				mScope.Connect();

				// Build the class and get its methods
				using (ManagementClass mClass = new ManagementClass(mScope, mScope.Path, null))
				{
					// Create the registry provider proxy with the class object
					StdRegProvProxy regProvider = new StdRegProvProxy(mClass);

					// POWERSHELL
					// ----------------------------------------------------------------
					// Check for PowerShell
					if (regProvider.EnumKey("SOFTWARE\\Microsoft").Contains(PowerShell, StringComparer.OrdinalIgnoreCase))
					{
						// Get all installations of Powershell from the registry
						string[] psInstSubKeys = regProvider.EnumKey($"SOFTWARE\\Microsoft\\{PowerShell}");

						// Walk all sub-keys of installed PowerShell versions
						foreach (string subKey in psInstSubKeys)
						{
							// Each subkey is checked on its own: a missing value or an unparsable
							// version is logged and skipped, and the remaining installations are
							// still examined.
							try
							{
								// Get installation status
								long state = regProvider.GetDwordValue(
									$"SOFTWARE\\Microsoft\\{PowerShell}\\{subKey}", "Install");

								// If PowerShell is marked installed
								if (state == 1)
								{
									// Get Powershell version
									string ver = regProvider.GetStringValue(
										$"SOFTWARE\\Microsoft\\{PowerShell}\\{subKey}\\{PowerShellEngine}",
										"PowerShellVersion");

									// Versions has a public setter, so it may have been replaced
									// with null after construction.
									if (result.Versions == null)
									{
										result.Versions = new System.Collections.Generic.List<Version>();
									}

									// One installed version is enough to pass, but every installed
									// one is collected for the caller.
									result.Versions.Add(new Version(ver));

									// Set the state as ALREADY INSTALLED
									result.State = ResultState.Passed;
								}
							}
							catch (Exception ex)
							{
								//Log the exception with deployment log
								DeploymentLog.Write(ex);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				//Log the exception with deployment log
				DeploymentLog.Write(ex);
				// Connection and enumeration failures, unlike per-subkey ones, are rethrown.
				throw;
			}

			return result;
		}
	}
}
