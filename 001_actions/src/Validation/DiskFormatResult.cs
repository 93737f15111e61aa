/*
 * Result of a disk-format check on a remote host, holding the volume label, drive letter and
 * cluster disk object ID that were found there, with display labels ordered 12 to 14.
 */
using System.ComponentModel;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Common.Attributes;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
namespace EvveVex.SmartDeployment.Actions.Validation
{
	public class DiskFormatResult : RemotePrerequisiteResult
	{
		[Category(CategoryProperties.None)]
		[Label("Actual Label", Order = 12)]
		[Description("The volume label assigned to the disk.")]
		public string ActualLabel
		{
			get;
			set;
		}

		[Category(CategoryProperties.None)]
		[Label("Actual Letter", Order = 13)]
		[Description("The drive letter assigned to the disk.")]
		public char ActualDriveLetter
		{
			// Being a char, an unset letter reads as '\0', not null.
			get;
			set;
		}

		[Category(CategoryProperties.None)]
		[Label("Cluster Disk ID", Order = 14)]
		[Description("The object ID of the cluster disk.")]
		public string ClusterDiskId
		{
			get;
			set;
		}
	}
}
