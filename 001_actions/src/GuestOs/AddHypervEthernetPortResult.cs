using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    /// <summary>
    /// Results of adding ethernet port
    /// </summary>
    public class AddHypervEthernetPortResult : ManagementActionResult
    {
        /// <summary>
        /// Port id
        /// </summary>
        public string PortId { get; set; }
    }
}
