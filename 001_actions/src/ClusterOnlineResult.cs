using EvveVex.SmartDeployment.Common.Entity;
using FailoverClusters.ObjectModel;

namespace EvveVex.SmartDeployment.Actions.Validation
{
 public class ClusterOnlineResult : RemotePrerequisiteResult
 {
  public ClusterResource[] OfflineResources { get; set; }
 }
}
