using System;
using System.Management;

using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	/// <summary>
	/// Contains the number of unfomatted disks.
	/// </summary>
	public class UnformattedPhysicalDiskResult : RemotePrerequisiteResult
	{
		/// <summary>
		/// Gets or sets the actual unformatted physical disk count.
		/// </summary>
		/// <value>
		/// The actual physical disk count.
		/// </value>
		public int ActualPhysicalDiskCount { get; set; }
	}

	/// <summary>
	/// Checks if a predefined number of disks are unformatted.
	/// </summary>
	public class UnformattedPhysicalDiskPrerequisite : RemotePrerequisite<UnformattedPhysicalDiskResult>
	{
		/// <summary>
		/// Gets or sets the physical disk count.
		/// </summary>
		/// <value>
		/// The physical disk count.
		/// </value>
		public int PhysicalDiskCount { get; set; }

		/// <summary>
		/// Validates the parameters.
		/// </summary>
		/// <returns></returns>
		public override bool ValidateParameters()
		{
			bool result = base.ValidateParameters();

			try
			{
				// Zero is allowed and makes the check pass on any host, since the disk count is
				// never negative.
				if (PhysicalDiskCount < 0)
				{
					throw new ActionParameterException("Parameter: PhysicalDiskCount");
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
		/// Executes this instance.
		/// </summary>
		public override UnformattedPhysicalDiskResult Execute()
		{
			UnformattedPhysicalDiskResult result = base.Execute() ?? new UnformattedPhysicalDiskResult();

			// Set connection options
			ConnectionOptions connOptions = new ConnectionOptions();
			if (Credential != null && !string.IsNullOrWhiteSpace(Credential.UserName))
			{
				connOptions.Username = Credential.UserName;
				connOptions.Password = Credential.Password;
			}

			string scope = $@"\\{ComputerName}\root\cimv2";

			try
			{
				// Create and connect to management scopes
				ManagementScope mScope = new ManagementScope(scope, connOptions);
				mScope.Connect();

				// Search candidate disks
				SelectQuery driveQuery = new SelectQuery("Win32_DiskDrive", "Partitions = 0");
				// A disk counts as unformatted only when it has no partitions; a partitioned disk
				// without a file system is not counted.
				using (ManagementObjectSearcher driveSearcher = new ManagementObjectSearcher(mScope, driveQuery))
				{
					using (ManagementObjectCollection movDrives = driveSearcher.Get())
					{
						int count = movDrives.Count;

						// At least PhysicalDiskCount such disks must exist, and more also pass.
						// Example: with 2 required, finding 3 passes and finding 1 fails.
						if (count >= PhysicalDiskCount)
						{
							result.State = ResultState.Passed;
						}

						// The count is reported whether or not the check passed.
						result.ActualPhysicalDiskCount = count;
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
	}
}
