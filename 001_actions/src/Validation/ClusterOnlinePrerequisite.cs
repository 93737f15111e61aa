/*
 * Gathers every resource of every group in the cluster on ComputerName whose state is not Online,
 * skipping resources whose type name is Virtual Machine in any case, into OfflineResources. The
 * result is Successful only when that list is empty; when no cluster is returned, OfflineResources
 * is not assigned here.
 */
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Linq;

namespace EvveVex.SmartDeployment.Actions.Validation
{
 public class ClusterOnlinePrerequisite : RemotePrerequisite<ClusterOnlineResult>
 {
  public override ClusterOnlineResult Execute()
  {
   var result = base.Execute() ?? new ClusterOnlineResult();

   try
   {
    var cluster = ClusterContext.Get(ComputerName, Credential, usePacketPrivacy: false);

    if (cluster != null)
    {
     result.OfflineResources = cluster.Groups.SelectMany(g => g.Resources)
                                             .Where(r => !r.Type.Name.Equals("Virtual Machine", StringComparison.OrdinalIgnoreCase) && r.State != ClusterResuorceState.Online)
                                             .ToArray();

     if (!result.OfflineResources.Any())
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
