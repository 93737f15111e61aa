using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using EvveVex.Integrations.Common.Management;
using EvveVex.Integrations.Common.Management.root.Microsoft.Windows.Storage;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;
using Properties = EvveVex.SmartDeployment.Actions.Properties;

namespace EvveVex.SmartDeployment.Actions.Installation
{
	public class DiskFormatInstallResult : RemoteActionResult
	{
	#region Public Properties

		public String Label { get; set; }

		public Char DriveLetter { get; set; }

		public String ClusterDiskId { get; set; }

	#endregion Public Properties
	}

	public class DiskFormatInstallAction : RemoteAction<DiskFormatInstallResult>
	{
		private const UInt64 MaxPartitionSize = 281474967273472;

#region Public Properties

		public String DriveId { get; set; }

		public String Label { get; set; }

#endregion Public Properties

		public override Boolean ValidateParameters()
		{
			var result = base.ValidateParameters();
			if (String.IsNullOrEmpty(DriveId))
				throw new ActionParameterException("Parameter: DriveId");
			return result;
		}

		public override DiskFormatInstallResult Execute()
		{
			var result = base.Execute() ?? new DiskFormatInstallResult();

			try
			{
				var service = ManagementProxy.Connect(ComputerName, Credential);

				service.RefreshDisks();
				var targetDisk = FindDisk(service);

				PrepareDisk(service, targetDisk);
				MSFT_Partition partition = FindOrCreateDiskPartition(service, targetDisk);

				MSFT_Volume volume = FindVolume(service, partition);
				service.FormatVolume(volume.VolumePath, null, Label);

				volume = FindVolume(service, partition);
				result.DriveLetter = volume.DriveLetter ?? default(Char);
				result.Label = volume.FileSystemLabel;

				targetDisk = FindDisk(service);

				// Check the disk style, if GPT then it is for Storage Spaces and need to use the GUID.
				result.ClusterDiskId = (targetDisk.PartitionStyle == DiskPartitionStyle.GPT) ? targetDisk.Guid.ToString(System.Globalization.CultureInfo.InvariantCulture) : targetDisk.Signature.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex);
				throw;
			}

			result.State = ResultState.PerformedSuccessful;
			return result;
		}

		private MSFT_Disk FindDisk(IEvveVexManagementService service)
		{
			MSFT_Disk disk = service.GetInstances<MSFT_Disk>().FirstOrDefault(d => DriveId.Equals(d.UniqueId));
			if (disk == null)
				throw new Exception("Disk " + DriveId + " not found.");
			return disk;
		}

		private void PrepareDisk(IEvveVexManagementService service, MSFT_Disk targetDisk)
		{
			if (targetDisk.IsOffline)
				service.BringDiskOnline(targetDisk.DiskIndex);
			if (targetDisk.PartitionStyle == DiskPartitionStyle.Unknown)
				service.InitializeDisk(targetDisk.DiskIndex, targetDisk.PreferredPartitionStyle);
		}

		private MSFT_Partition FindOrCreateDiskPartition(IEvveVexManagementService service, MSFT_Disk disk)
		{
			MSFT_Partition partition;
			if (service.IsDiskPartitioned(disk.DiskIndex))
			{
				partition = service.GetPartitions(disk.DiskIndex).FirstOrDefault(p => (disk.PartitionStyle != DiskPartitionStyle.GPT) || (p.Type == PartitionType.Basic));
				if (partition == null)
					throw new DeploymentException(String.Format("Partition of Disk {0} not found.", disk.DiskIndex));
			}
			else
			{
				// In WS2019+, the SP1 modification made to eliminate the need for this call doesn't apply.  Large disks that are
				// eligible for cluster usage still need to be partitioned
				if( service.Version >= new Version( 10, 0, 17763 ) )
				{
	 				// Create the partition based upon the mode requirements.
	 				partition = service.CreatePartition( disk.DiskIndex, null, true, autoAssignDriveLetter: true );
				}
				else
				{
				
					service.RefreshDisk(disk.DiskIndex);
					disk = FindDisk(service);
	
	 				// DSE fails when the disk is too big when adding a disk to a storage pool
					partition = service.CreatePartition(disk.DiskIndex, size: Math.Min(disk.LargestFreeExtent, MaxPartitionSize), autoAssignDriveLetter: true);
				}
				
				service.RefreshDisk(disk.DiskIndex);
			}
			return partition;
		}

		private MSFT_Volume FindVolume(IEvveVexManagementService service, MSFT_Partition partition)
		{
			MSFT_Volume volume = service.GetAssociators<MSFT_Volume>(partition.Path).FirstOrDefault();
			if (volume == null)
				throw new DeploymentException("Volume on Partition " + partition.Path + " not found");
			return volume;
		}
	}
}
