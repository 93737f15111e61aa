using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    /// <summary>
    /// Results of adding virtual hard disk
    /// </summary>
    public class AddHypervVirtualHardDiskResult : ManagementActionResult
    {
        /// <summary>
        /// Virtual hard disk id
        /// </summary>
        public string VirtualHardDiskId { get; set; }
    }
}
