/*
 * Result type for a network configuration reload that adds only the UPId string to the base action
 * result.
 */
using EvveVex.SmartDeployment.Actions;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs
{
    public class ProxmoxReloadNetworkConfigurationResult : ManagementActionResult
    {
        public string UPId { get; set; }
    }
}
