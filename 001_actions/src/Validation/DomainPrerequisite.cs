/*
 * Reads Win32_ComputerSystem over WMI to check whether the remote machine belongs to a domain,
 * optionally a specific one. The membership flag and the domain name are always reported. State is
 * set only when the machine is a domain member.
 */
using System;
using System.Linq;
using System.Management;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	public class DomainPrerequisite : RemotePrerequisite<DomainResult>
	{
		public string DomainName { get; set; }
		
		public override DomainResult Execute()
		{
			DomainResult result = base.Execute() ?? new DomainResult();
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
				scope.Connect();
				// EnumerateDeep also returns instances of derived classes; only the first instance
				// is read.
				using (var computer = new ManagementClass(scope, new ManagementPath("Win32_ComputerSystem"), null))
				using (var instances = computer.GetInstances(new EnumerationOptions { EnumerateDeep = true }))
				using (var instance = instances.OfType<ManagementObject>().FirstOrDefault())
				{
					bool isPartOfDomain = (bool)instance["PartOfDomain"];
					string domain = (string)instance["Domain"];
					// A blank DomainName accepts any domain. Otherwise the domain must match
					// case-insensitively, for example "corp.local" matches "CORP.LOCAL". When the
					// machine is not in a domain, State keeps the value it already had.
					if (isPartOfDomain)
						result.State = string.IsNullOrWhiteSpace(DomainName) ?
							ResultState.Success : (DomainName.Equals(domain, StringComparison.OrdinalIgnoreCase) ?
							ResultState.Success : ResultState.Failed);
					result.IsDomainMember = isPartOfDomain;
					result.ActualDomainName = domain;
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
