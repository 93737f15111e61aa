/*
 * Result of the MPIO install action; it adds nothing to RemoteActionResult.
 */
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class MpioInstallResult: RemoteActionResult
    {
    }
}
