/*
 * Checks that the cluster on ComputerName lists the disk named by ClusterDiskId among its
 * available disks and that the disk is seen by more than one node. ValidateParameters requires the
 * id to parse as an Int64 or a Guid; Execute sets Successful only when a cluster is returned and a
 * matching disk passes the node test.
 */
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Linq;

namespace EvveVex.SmartDeployment.Actions.Validation
{
 public class ClusterAvailableDiskPrerequisite : RemotePrerequisite<ClusterAvailableDiskResult>
 {
  public string ClusterDiskId { get; set; }

  public override bool ValidateParameters()
  {
   var validated = base.ValidateParameters();

   try
   {
    if (!Int64.TryParse(ClusterDiskId, out var id) && !Guid.TryParse(ClusterDiskId, out var guid))
    {
     throw new ActionParameterException("Parameter: ClusterDiskId");
    }
   }
   catch (Exception e)
   {
    DeploymentLog.Write(e);
    throw;
   }

   return validated;
  }

  public override ClusterAvailableDiskResult Execute()
  {
   var result = base.Execute() ?? new ClusterAvailableDiskResult();

   try
   {
    var cluster = ClusterContext.Get(ComputerName, Credential, usePacketPrivacy: false);

    if (cluster != null)
    {
     var disk = ClusterContext.GetAvailableDisks(ComputerName, Credential).FirstOrDefault(d => d.Id.Equals(ClusterDiskId, StringComparison.OrdinalIgnoreCase));

     // A disk with no node list or only one node leaves the state unchanged; a Nodes array of
     // length 2 passes.
     if (disk != null && disk.Nodes != null && disk.Nodes.Length > 1)
     {
      result.State = ResultState.Successful;
     }
    }
   }
   catch (Exception e)
   {
    DeploymentLog.Write(e);
    throw;
   }

   return result;
  }
 }
}
