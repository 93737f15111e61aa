/*
 * Checks that a disk, found by its unique id on a remote machine, carries a volume with the
 * expected label, and reports what it found. Execute connects through the management proxy and
 * refreshes the disk list. It then finds the disk, then a usable partition, then that partition's
 * volume; FindVolume is also called inside the partition filter for GPT disks. A missing disk
 * throws. A missing partition or volume leaves the result unfilled.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Runtime;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;
using EvveVex.Integrations.Common.Management;
using EvveVex.Integrations.Common.Management.root.Microsoft.Windows.Storage;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	public class DiskFormatPrerequisite : RemotePrerequisite<DiskFormatResult>
	{
		public string DriveId { get; set; }
		
		public string Label { get; set; }
		
		/// <summary>
		/// DriveId must be set; Label is not checked here, so a null Label simply fails the
		/// comparison in Execute.
		/// </summary>
		public override bool ValidateParameters()
		{
			bool baseValue = base.ValidateParameters();
			if (string.IsNullOrEmpty(DriveId))
				throw new ActionParameterException("Parameter: DriveId");
			return baseValue;
		}
		
		public override DiskFormatResult Execute()
		{
			DiskFormatResult result = base.Execute() ?? new DiskFormatResult();
			try
			{
				IEvveVexManagementService service = ManagementProxy.Connect(ComputerName, Credential);
		
				// The disk list is refreshed before the lookups so that they see the current disk
				// layout.
				service.RefreshDisks();
		
				MSFT_Disk disk = FindDisk(service);
				MSFT_Partition partition = FindDiskPartition(service, disk);
				if (partition != null)
				{
					MSFT_Volume volume = FindVolume(service, partition);
					if (volume != null)
					{
						// Only a case-insensitive label match sets Success; the actual letter,
						// label and disk id are reported either way.
						if (volume.FileSystemLabel.Equals(Label, StringComparison.OrdinalIgnoreCase))
							result.State = ResultState.Success;
						result.ActualDriveLetter = volume.DriveLetter ?? '\0';
						result.ActualLabel = volume.FileSystemLabel;
						// GPT disks are identified by their Guid and other disks by their
						// Signature, both formatted invariantly so the text does not depend on the
						// local culture.
						result.ClusterDiskId = (disk.PartitionStyle == DiskPartitionStyle.GPT) ?
							disk.Guid.ToString(CultureInfo.InvariantCulture) :
							disk.Signature.ToString(CultureInfo.InvariantCulture);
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
		
		private MSFT_Disk FindDisk(IEvveVexManagementService service)
		{
			// Matching on UniqueId is exact and case-sensitive, and the first matching disk wins.
			MSFT_Disk target = service.GetInstances<MSFT_Disk>().FirstOrDefault(disk => DriveId.Equals(disk.UniqueId));
			return (target) ?? throw new DeploymentException($"Target drive \"{DriveId}\" not found");
		}
		
		private MSFT_Partition FindDiskPartition(IEvveVexManagementService service, MSFT_Disk disk)
		{
			MSFT_Partition partition = null;
			if (service.IsDiskPartitioned(disk.DiskIndex))
			{
				// On a non-GPT disk the first partition is taken. On a GPT disk, for partitions
				// [EFI, MSR without volume, data with volume], the EFI entry is skipped, the MSR
				// fails the volume check, and the data partition is returned.
				partition = service.GetPartitions(disk.DiskIndex)
					.FirstOrDefault(p => (disk.PartitionStyle != DiskPartitionStyle.GPT) || ((p.Type != MSFT_PartitionType.EfiSystem) && (FindVolume(service, p) != null)));
			}
			return partition;
		}
		
		/// <summary>
		/// Returns the first volume associated with the partition's object path, or null when there
		/// is none.
		/// </summary>
		private MSFT_Volume FindVolume(IEvveVexManagementService service, MSFT_Partition partition)
		{
			return service.GetAssociators<MSFT_Volume>(partition.Path).FirstOrDefault();
		}
	}
}
