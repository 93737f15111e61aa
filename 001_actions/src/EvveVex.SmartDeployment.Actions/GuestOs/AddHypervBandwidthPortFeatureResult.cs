using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    /// <summary>
    /// Results of adding bandwidth feature to port
    /// </summary>
    public class AddHypervBandwidthPortFeatureResult : ManagementActionResult
    {

    }
}
