/*
 * Declares an empty result type for witness disk installation, adding nothing to
 * RemoteActionResult.
 */
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class ClusterWitnessDiskInstallResult : RemoteActionResult
    {
    }
}
