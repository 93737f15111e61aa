/*
 * Checks through the 64-bit remote registry that the MPIO device id is listed in every
 * multi-string registry value named by MpioSupport.PointList. Each entry supplies a key and a
 * value name. The device id is compared case-insensitively. The check passes only if every value
 * contains it, so an empty point list also passes.
 */
using System;
using System.Linq;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System.Management;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	public class MpioPrerequisite : RemotePrerequisite<MpioResult>
	{
		public override MpioResult Execute()
		{
			MpioResult result = base.Execute() ?? new MpioResult();

			ConnectionOptions options = new ConnectionOptions();
			if ((Credential != null) && !string.IsNullOrWhiteSpace(Credential.UserName))
			{
				options.Username = Credential.UserName;
				options.Password = Credential.Password;
			}
			string path = string.Format("\\\\{0}\\root\\cimv2", ComputerName);
			try
			{
				// The object initializer adds the same 64-bit provider context entries to the
				// scope before it connects.
				var scope = new ManagementScope(path, options)
				{
					Options = { Context = { { "__ProviderArchitecture", 64 }, { "__RequiredArchitecture", true } } }
				};
				scope.Connect();
				using (var stdRegProv = new ManagementClass(scope, new ManagementPath("StdRegProv"), null))
				{
					var proxy = new StdRegProvProxy(stdRegProv);
					if (MpioSupport.PointList
						.Select(p => proxy.GetMultiStringValue(p.Key, p.Value))
						.All(v => v.Contains(MpioSupport.DeviceId, StringComparer.OrdinalIgnoreCase)))
					{
						result.State = ResultState.Success;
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
