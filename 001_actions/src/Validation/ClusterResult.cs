/*
 * Result of the cluster check, reporting the name, FQDN, domain and node names actually found.
 */
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.Validation
{
 public class ClusterResult : RemotePrerequisiteResult
 {
  public string ActualName { get; set; }

  public string Fqdn { get; set; }

  public string Domain { get; set; }

  public string[] Nodes { get; set; }
 }
}
