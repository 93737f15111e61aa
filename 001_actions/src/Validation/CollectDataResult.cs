/*
 * Holds the server group and its member servers gathered by the collection step.
 */
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.Validation
{
 public class CollectDataResult : ExecutivePrerequisiteResult
 {
  public ServerGroupData ServerGroup { get; set; }

  public ServerData[] Servers { get; set; }
 }
}
