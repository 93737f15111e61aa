using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    /// <summary>
    /// Results of adding scsi controller
    /// </summary>
    public class AddHypervScsiControllerResult : ManagementActionResult
    {
        /// <summary>
        /// List of controller ids
        /// </summary>
        public string[] Controllers { get; set; }
    }
}
