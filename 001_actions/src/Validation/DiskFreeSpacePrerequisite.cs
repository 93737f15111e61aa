/*
 * Checks that a logical disk on a remote machine has at least the requested free space, using WMI
 * in root\cimv2. By default the check targets the system drive: a token value is resolved through
 * Win32_OperatingSystem.SystemDrive. It then reads Win32_LogicalDisk.FreeSpace for that device.
 * The resolved device id and the free space are reported whether or not the check passes.
 */
using System;
using System.Linq;
using System.Management;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	public class DiskFreeSpacePrerequisite : RemotePrerequisite<DiskFreeSpaceResult>
	{
		/// <summary>
		/// Sentinel value meaning "the system drive"; it is compared case-insensitively in Execute.
		/// </summary>
		public const string SystemDiskToken = @"__SYS_DISK_TOKEN__";
		
		public DiskFreeSpacePrerequisite()
		{
			Disk = SystemDiskToken;
		}
		
		public string Disk { get; set; }
		
		public decimal FreeSpace { get; set; }
		
		public override bool ValidateParameters()
		{
			bool baseValue = base.ValidateParameters();
			try
			{
				if (string.IsNullOrWhiteSpace(Disk))
					throw new ActionParameterException("Parameter: Disk");
				// FreeSpace is compared directly with Win32_LogicalDisk.FreeSpace, which is in
				// bytes, so this requires at least one byte.
				if (FreeSpace < decimal.One)
					throw new ActionParameterException("Parameter: FreeSpace");
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}
			return baseValue;
		}
		
		public override DiskFreeSpaceResult Execute()
		{
			DiskFreeSpaceResult result = base.Execute() ?? new DiskFreeSpaceResult();
			ConnectionOptions options = new ConnectionOptions();
			// Credentials are copied only when a user name is present; otherwise the connection
			// options carry no user name or password.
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
				string deviceID = Disk;
				if (deviceID.Equals(SystemDiskToken, StringComparison.OrdinalIgnoreCase))
				{
					using (var sys = new ManagementClass(scope, new ManagementPath("Win32_OperatingSystem"), null))
					using (var instances = sys.GetInstances())
					using (var disk = instances.OfType<ManagementObject>().FirstOrDefault())
					{
						// SystemDrive is a value such as "C:", which matches the DeviceID format
						// used in the path below.
						deviceID = (string)disk["SystemDrive"];
					}
				}
				using (var ld = new ManagementObject(scope,
					new ManagementPath($@"Win32_LogicalDisk.DeviceID='{deviceID}'"), null))
				{
					ld.Get();
					var freeSpace = (UInt64)ld["FreeSpace"];
					// For example, a request of 10737418240 against a disk with 5000000000 free
					// bytes leaves State unchanged.
					if ((decimal)freeSpace >= FreeSpace)
						result.State = ResultState.Success;
					result.ActualDisk = deviceID;
					result.ActualFreeSpace = freeSpace;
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
