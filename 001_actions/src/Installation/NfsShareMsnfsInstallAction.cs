using System;
using System.Management;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using Properties = EvveVex.SmartDeployment.Actions.Properties;

namespace EvveVex.SmartDeployment.Actions.Installation
{
	public class NfsShareMsnfsInstallAction : __NfsShareInstallAction
	{
		public override NfsShareInstallResult Execute()
		{
			var result = base.Execute() ?? new NfsShareInstallResult();

			var options = new ConnectionOptions();
			if (Credential != null && !String.IsNullOrWhiteSpace(Credential.UserName))
			{
				// Username use a form like: DOMAIN\Administrator
				options.Username = Credential.UserName;
				options.Password = Credential.Password;
			}
			string actualNode = GetPathActiveNode();
			string scopePath = String.Format(@"\\{0}\root\msnfs", actualNode);

			try
			{
				var scope = new ManagementScope(scopePath, options);

				scope.Connect();

				Boolean ifExists;
				using (var query = new ManagementObjectSearcher(scope, new SelectQuery("MSNFS_Export", String.Format("Alias = '{0}' AND PathName = '{1}'", EscapeWql(Name), Path.Replace("\\", "\\\\").Replace("'", "\\'")))))
				{
					using (var results = query.Get())
						ifExists = (results.Count != 0 );
				}
				if (!ifExists)
				{
					using (var classProcess = new ManagementClass(scope, new ManagementPath("MSNFS_Export"), null))
					{
						var args = classProcess.GetMethodParameters("CreateShare");
						var instance = classProcess.CreateInstance();
						if (instance == null)
							throw new NullReferenceException();
						instance["Alias"] = Name;
						instance["PathName"] = Path;
						args["ExportInfo"] = instance;

						var outparams = classProcess.InvokeMethod("CreateShare", args, null);
						if ((outparams == null) || (!outparams["ReturnValue"].Equals((UInt32)0)))
							throw new ReturnValueException(String.Format(Properties.Resources.ReturnValueException, "MSNFS_Export.CreateShare", (outparams == null) ? Properties.Resources.Unknown : outparams["ReturnValue"]));
					}
				}
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}

			result.State = ResultState.PerformedSuccessful;
			return result;
		}

		private static String EscapeWql(String value)
		{
			return (value == null) ? null : value.Replace("\\", "\\\\").Replace("'", "\\'");
		}
	}
}
