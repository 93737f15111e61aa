using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.Validation
{
 /// <summary>
 /// Adds no members to RemotePrerequisiteResult; only its type differs.
 /// </summary>
 public class ClusterDiskResult : RemotePrerequisiteResult
 {
 }
}
