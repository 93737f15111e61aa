/*
 * Result of the online check, carrying the resources found not Online.
 */
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.Validation
{
 public class ClusterOnlineResult : RemotePrerequisiteResult
 {
  public ClusterResource[] OfflineResources { get; set; }
 }
}
