/*
 * Result type for the null-port variant of the disk assign loop.
 */
namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class DiskNullPortAssignLoopInstallResult : DiskAssignLoopInstallResult
    {
    }
}
