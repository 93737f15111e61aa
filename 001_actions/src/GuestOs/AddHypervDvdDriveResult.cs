using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    /// <summary>
    /// Results of adding DVD drive
    /// </summary>
    public class AddHypervDvdDriveResult : ManagementActionResult
    {
        /// <summary>
        /// Dvd drive id
        /// </summary>
        public string DvdDriveId { get; set; }
    }
}
