/*
 * Declares an empty internal class that does not derive from InternalEntity.
 */
namespace EvveVex.SmartDeployment.Actions.Internal
{
    internal class DiskDriveToDiskPartition
    {
    }
}
