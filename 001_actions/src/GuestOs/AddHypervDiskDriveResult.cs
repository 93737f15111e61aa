using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    /// <summary>
    /// Results of adding disk drive
    /// </summary>
    public class AddHypervDiskDriveResult : ManagementActionResult
    {
        /// <summary>
        /// Disk drive id
        /// </summary>
        public string DiskDriveId { get; set; }
    }
}
