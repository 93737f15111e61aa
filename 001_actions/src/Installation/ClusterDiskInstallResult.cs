/*
 * Declares a result type that derives from RemoteActionResult and adds no members, carrying only
 * what its base defines.
 */
using System.Management;
using EvveVex.Integrations.Common.Management;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

#pragma warning disable 1591

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class ClusterDiskInstallResult : RemoteActionResult
    {

    }
}
