/*
 * Checks that a disk whose id equals ClusterDiskId, ignoring case, is a resource of the storage
 * group of the cluster on ComputerName. The id must parse as an Int64 or a Guid, and Execute sets
 * Successful only when a cluster is returned and such a disk is found.
 */
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Linq;

namespace EvveVex.SmartDeployment.Actions.Validation
{
 public class ClusterDiskPrerequisite : RemotePrerequisite<ClusterDiskResult>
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

  public override ClusterDiskResult Execute()
  {
   var result = base.Execute() ?? new ClusterDiskResult();

   try
   {
    var cluster = ClusterContext.Get(ComputerName, Credential, usePacketPrivacy: false);

    if (cluster != null)
    {
     // First throws when no group has the Storage type; the catch logs and rethrows it, so that
     // case fails the call rather than returning an unsuccessful result.
     var disk = cluster.Groups.First(g => g.Type == ClusterGroupType.Storage)
                              .Resources.OfType<ClusterDisk>().FirstOrDefault(d => d.Id.Equals(ClusterDiskId, StringComparison.OrdinalIgnoreCase));

     if (disk != null)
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
