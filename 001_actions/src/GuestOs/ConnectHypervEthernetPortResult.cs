using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    /// <summary>
    /// Results of conntecting ethernet port to virtual switch
    /// </summary>
    public class ConnectHypervEthernetPortResult : ManagementActionResult
    {
        /// <summary>
        /// Connection id
        /// </summary>
        public string ConnectionId { get; set; }
    }
}
