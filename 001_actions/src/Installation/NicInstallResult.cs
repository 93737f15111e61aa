/*
 * Result of a NIC install, carrying the host port that was actually used.
 */
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class NicInstallResult:RemoteActionResult
    {
        public iSCSIPort ActualHostPort { get; set; }
    }
}
