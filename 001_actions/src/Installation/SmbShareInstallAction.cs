/*
 * Creates a plain SMB disk share over WMI on the cluster node that currently owns Path. It does
 * nothing when a cluster share with the same name and path already exists. With EveryoneWrite set,
 * it attaches a security descriptor granting Everyone full control. A non-zero return code from
 * Win32_Share.Create becomes a ReturnValueException, and every exception is logged and rethrown.
 */
using System;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;
using EvveVex.Integrations.Common.Management.root.CIMV2;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
	/// <summary>
	///     Provides SMB installation action result.
	/// </summary>
	public class SmbShareInstallResult : ShareInstallResult
	{
	}

	/// <summary>
	///     Provides SMB installation action.
	/// </summary>
	public class SmbShareInstallAction : ShareInstallAction<SmbShareInstallResult>
	{
		/// <summary>
		///     Gets or sets a value indicating whether 'Everyone' gets write access to the share.
		/// </summary>
		public bool EveryoneWrite { get; set; }

		/// <summary>
		///     Executes action.
		/// </summary>
		/// <returns>Returns action result.</returns>
		public override SmbShareInstallResult Execute()
		{
			var response = base.Execute() ?? new SmbShareInstallResult();
			var options = new ConnectionOptions();
			// Explicit credentials are set only when a user name is given; otherwise the
			// connection uses the caller's own identity.
			if (Credential != null && !string.IsNullOrWhiteSpace(Credential.UserName))
			{
				options.Username = Credential.UserName;
				options.Password = Credential.Password;
			}

			// The connection targets the node returned by GetPathActiveNode rather than
			// ComputerName.
			var node = GetPathActiveNode();
			var mgmtPath = $@"\\{node}\root\cimv2";

			try
			{
				var scope = new ManagementScope(mgmtPath, options);
				scope.Connect();
				// This matches cluster share names of the form \\anything\Name. Every backslash is
				// then doubled for WQL, so a Path of C:\Data is compared as C:\\Data.
				var filter = $"Name LIKE '\\\\%\\{Name}' AND Path = '{Path}'";

				bool exists;
				using (var searcher = new ManagementObjectSearcher(scope, new SelectQuery("Win32_ClusterShare", filter.Replace(@"\", @"\\"))))
				{
					using (var instances = searcher.Get())
					{
						// Only whether a share exists matters. An existing share makes the action
						// succeed without changes.
						exists = instances.Count > 0;
					}
				}

				if (!exists)
				{
					using (var smbShare = new ManagementClass(scope, new ManagementPath("Win32_Share"), null))
					{
						var methodParameters = smbShare.GetMethodParameters("Create");
						methodParameters["Name"] = Name;
						methodParameters["Path"] = Path;
						// Type 0 creates a disk drive share.
						methodParameters["Type"] = 0;
						if (EveryoneWrite)
							methodParameters["Access"] = GetEveryoneWriteAce();

						var outParams = smbShare.InvokeMethod("Create", methodParameters, null);
						// ReturnValue comes back boxed as a uint, so it is compared with 0U.
						// Comparing with a boxed int 0 would never be equal.
						if (outParams == null || !outParams["ReturnValue"].Equals(0U))
						{
							throw new ReturnValueException(
								string.Format(
									Resources.ReturnValueException,
									"Win32_Share.Create",
									outParams != null ? outParams["ReturnValue"] : Resources.Unknown)
							);
						}
					}
				}
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}

			response.State = ResultState.Success;
			return response;
		}

		/// <summary>
		///     Returns ACE for 'Everyone' account granting full real write access.
		/// </summary>
		/// <returns>Returns ACE for 'Everyone' account granting write access.</returns>
#pragma warning disable CA1416, CA1422
		private static ManagementObject GetEveryoneWriteAce()
		{
			var everyoneClass = new ManagementClass("win32_trustee");
			var trusteeData = everyoneClass.CreateInstance();

			if (trusteeData == null)
				throw new Exception("if (trusteeData == null)");

			// The trustee is identified only by the name "Everyone".
			trusteeData["name"] = "Everyone";

			var accessMaskEveryoneClass = new ManagementClass("win32_ace");
			var aceData = accessMaskEveryoneClass.CreateInstance();

			if (aceData == null)
				throw new Exception("if (aceData == null)");

			// The access mask grants full control, and the inherit flags extend it to subfolders
			// and files.
			aceData["accessmask"] = (int)FileSystemRights.FullControl;
			aceData["aceflags"] = (int)(AceFlags.ContainerInherit | AceFlags.ObjectInherit);
			aceData["acetype"] = (int)AccessControlType.Allow;
			aceData["trustee"] = trusteeData;

			var collectionEveryoneClass = new ManagementClass("win32_securitydescriptor");
			var descriptorData = collectionEveryoneClass.CreateInstance();

			if (descriptorData == null)
				throw new Exception("if (descriptorData == null)");

			// 4 is SE_DACL_PRESENT, so the DACL below is honoured. That DACL contains this single
			// allow entry.
			descriptorData["controlflags"] = 4;
			descriptorData["DACL"] = new[] {aceData};

			return descriptorData;
		}
#pragma warning restore CA1416, CA1422
	}
}
