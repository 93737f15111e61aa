/*
 * Checks through the remote registry and WMI that the Executive server software is installed at or
 * above a required version and build. The 64-bit registry is read through StdRegProv. Each key
 * level is checked before it is read, and a serverInstalled value of 1 is required. A product key
 * path stored under the root key then leads to the version, build and install path. The state of a
 * service named dcsx, and whether a cmdlets DLL is present, are added after that. Errors in these
 * last two steps are only logged; any other error is logged and rethrown.
 */
using System;
using System.Linq;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System.Management;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	public class ExecutivePrerequisite : RemotePrerequisite<ExecutiveResult>
	{
		/// <summary>
		/// Fixed path of the product's registry root. It is read only after both parent key levels
		/// have been found.
		/// </summary>
		private const string RegRoot = @"SOFTWARE\Evvevex\Executive";
		
		public Version Version { get; set; }
		
		public Version BuildNumber { get; set; }
		
		public override bool ValidateParameters()
		{
			bool baseValue = base.ValidateParameters();
			try
			{
				if (Version == null)
					throw new ActionParameterException("Parameter: Version");
				if (BuildNumber == null)
					throw new ActionParameterException("Parameter: BuildNumber");
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}
			return baseValue;
		}
		
		public override ExecutiveResult Execute()
		{
			ExecutiveResult result = base.Execute() ?? new ExecutiveResult();
			ConnectionOptions options = new ConnectionOptions();
			if ((Credential != null) && !string.IsNullOrWhiteSpace(Credential.UserName))
			{
				options.Username = Credential.UserName;
				options.Password = Credential.Password;
			}
			string path = $@"\\{ComputerName}\root\cimv2";
			try
			{
				var scope = new ManagementScope(path, options);
				// Asking for the 64-bit provider makes StdRegProv read the 64-bit registry view
				// even when the calling process is 32-bit.
				scope.Options.Context.Add("__ProviderArchitecture", 64);
				scope.Options.Context.Add("__RequiredArchitecture", true);
				scope.Connect();
				using (var stdRegProv = new ManagementClass(scope, new ManagementPath("StdRegProv"), null))
				{
					var proxy = new StdRegProvProxy(stdRegProv);
					var subKeys = proxy.EnumKey(@"SOFTWARE");
					if (subKeys.Contains("EvveVex", StringComparer.OrdinalIgnoreCase))
					{
						subKeys = proxy.EnumKey(@"SOFTWARE\Evvevex");
						if (subKeys.Contains("Executive", StringComparer.OrdinalIgnoreCase))
						{
							var values = proxy.EnumValues(RegRoot);
							if (values.Contains("serverInstalled", StringComparer.OrdinalIgnoreCase) &&
								proxy.GetDwordValue(RegRoot, "serverInstalled") == 1)
							{
								// BaseProductKey holds a further key path, which is read for the
								// version, build and install path.
								var productRoot = proxy.GetStringValue(RegRoot, "BaseProductKey");
								var productVersion = proxy.GetStringValue(productRoot, "ProductVersion");
								var productBuild = proxy.GetStringValue(productRoot, "ProductBuild");
								// Version strings that cannot be parsed throw here, and the outer
								// handler logs and rethrows the exception.
								result.ActualVersion = new Version(productVersion);
								result.ActualBuildNumber = new Version(productBuild);
								result.InstallPath = proxy.GetStringValue(productRoot, "InstallPath");
								using (var searcher = new ManagementObjectSearcher(scope,
									new SelectQuery("Win32_Service", "Name = 'dcsx'")))
								using (var services = searcher.Get())
								using (var dcsx = services.OfType<ManagementObject>().FirstOrDefault())
								{
									if (dcsx != null)
										try
										{
											// Spaces are removed before a case-insensitive parse.
											// For example, "Stop Pending" becomes "StopPending". A
											// value that cannot be parsed is logged, and the
											// remaining fields keep their values.
											result.DcsxState = (DcsxState)Enum.Parse(typeof(DcsxState), ((string)dcsx["State"]).Replace(" ", ""), true);
											result.DcsxStatus = (DcsxStatus)Enum.Parse(typeof(DcsxStatus), ((string)dcsx["Status"]).Replace(" ", ""), true);
										}
										catch (Exception ex)
										{
											DeploymentLog.Write(ex);
										}
								}
								// The required Version and BuildNumber are lower bounds. Success
								// also needs both service values to differ from Unknown. If the
								// service was not found, these fields keep their initial values.
								result.State = ((Version <= result.ActualVersion) &&
									(BuildNumber <= result.ActualBuildNumber) &&
									(result.DcsxState != DcsxState.Unknown) && (result.DcsxStatus != DcsxStatus.Unknown)) ?
									ResultState.Success : ResultState.Failed;
				
								try
								{
									// Backslashes are doubled and quotes are escaped so that the
									// path fits in a WQL string literal. For example, C:\Program
									// Files becomes C:\\Program Files.
									var path1 = result.InstallPath.Replace(@"\", @"\\").Replace("'", @"\'");
									var query1 = new SelectQuery(
										"CIM_Datafile",
										$@"Name = '{path1}\\EvveVex.Executive.Cmdlets.dll'"
									);
									using (var searcher1 = new ManagementObjectSearcher(scope, query1))
									using (var files = searcher1.Get())
									{
										// The shell counts as installed only when exactly one file
										// matches.
										result.IsShellInstalled = (files.Count == 1);
									}
								}
								catch (Exception ex)
								{
									DeploymentLog.Write(ex);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}
			return result;
		}
	}
}
