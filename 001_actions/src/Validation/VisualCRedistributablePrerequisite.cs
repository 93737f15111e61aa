/*
 * Detects a Visual C++ Redistributable bundle on the target node by reading its remote registry
 * uninstall entries under the action's credential. Execute hands GetUninstallBundle to
 * ImpersonateRunInstallAction as a delegate, which fills the captured bundle variable; a non-null
 * bundle means the product is present, and its BundleVersion, when it parses, becomes
 * DetectedVersion.
 */
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Actions.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EvveVex.SmartDeployment.Actions.Validation
{

	public class VisualCRedistributablePrerequisiteResult : ManagementPrerequisiteResult
	{
		public Version DetectedVersion { get; set; }
	}

	/// <summary>
	///     Action that checks for the presence of Microsoft Visual C++ Redistributable on the target node.
	/// </summary>
	public class VisualCRedistributablePrerequisite : ManagementPrerequisite<ProductResult>
	{
		/// <summary>
		/// The Upgrade Code GUID for Visual C++ Redistributable (at least 2008 and onwards).
		/// </summary>
		public Guid UpgradeCode { get; set; }

		public override ProductResult Execute()
		{
			var result = base.Execute() ?? new ProductResult();

			try
			{
				// Due to a PowerShell remoting restriction regarding double-hop, we're using Registry to check
				// for product presence directly instead. Mildly unsafe, and architecture-specific.

				Dictionary<string, object> bundle = null;
				var action = new ImpersonateRunInstallAction()
				{
					Delegate = () => bundle = GetUninstallBundle(UpgradeCode),
					Credential = Credential
				};

				try
				{
					action.Execute();
				}
				catch (Exception ex)
				{
					// An exception raised through reflection is unwrapped to its inner cause,
					// whose message without trailing periods goes into the resource message, with
					// the cause kept as inner exception.
					var rootCause = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
					throw new Exception(string.Format(Resources.RemoteRegistryExceptionMessage, rootCause.Message.TrimEnd('.')), rootCause);
				}


				if (bundle != null)
				{
					result.State = ResultState.Success;
					// An empty or malformed BundleVersion fails TryParse and leaves
					// DetectedVersion unset, while State is still Success.
					if (Version.TryParse((string)bundle["BundleVersion"], out var parsedBundledVersion))
					{
						result.DetectedVersion = parsedBundledVersion;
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

		private Dictionary<string, object> GetUninstallBundle(Guid bundleUpgradeCode)
		{

			Dictionary<string, object> bundle = null;
			// Opens the 32-bit view of HKLM on ComputerName, so only entries registered in that
			// view are searched.
			using (var localMachine = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ComputerName, RegistryView.Registry32))
			using (var uninstallKey = localMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall"))
			{
				if (uninstallKey != null)
				{
					foreach (var productCode in uninstallKey.GetSubKeyNames())
					{
						using (var productKey = uninstallKey.OpenSubKey(productCode))
						{
							if (productKey != null)
							{
								// BundleUpgradeCode is read as a multi-string; a subkey without it
								// yields an empty array and is skipped.
								var candidateUpgradeCode = (string[])productKey.GetValue("BundleUpgradeCode", new string[0]);
								bool isMatch = candidateUpgradeCode.Any()
										&& Guid.TryParse(candidateUpgradeCode[0], out Guid parsedCandidateCode)
										&& parsedCandidateCode == bundleUpgradeCode;
								// The loop does not stop at a match, so if several subkeys match,
								// the last one enumerated is returned.
								if (isMatch)
								{
									bundle = new Dictionary<string, object>
									{
										["ProductCode"] = productCode,
										["BundleUpgradeCode"] = candidateUpgradeCode,
										["BundleVersion"] = productKey.GetValue("BundleVersion", string.Empty)
									};
								}
							}
						}
					}
				}
			}

			return bundle;
		}
	}
}
