/*
 * Checks that the cluster group named ClusterRoleName on ComputerName holds a disk resource whose
 * id equals ClusterDiskId, both compared ignoring case. ValidateParameters requires the id to
 * parse as an Int64 or a Guid and the role name to be non-blank; the id is tested first, so a bad
 * id is reported even when the name is also missing. Execute sets Successful only when both the
 * group and the disk are found.
 */
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Linq;

namespace EvveVex.SmartDeployment.Actions.Validation
{
 public class ClusterRoleDiskPrerequisite : RemotePrerequisite<ClusterRoleDiskResult>
 {
  public string ClusterDiskId { get; set; }

  public string ClusterRoleName { get; set; }

  public override Boolean ValidateParameters()
  {
   var validated = base.ValidateParameters();

   try
   {
    if (!Int64.TryParse(ClusterDiskId, out var id) && !Guid.TryParse(ClusterDiskId, out var guid))
    {
     throw new ActionParameterException("Parameter: ClusterDiskId");
    }

    if (String.IsNullOrWhiteSpace(ClusterRoleName))
    {
     throw new ActionParameterException("Parameter: ClusterRoleName");
    }
   }
   catch (Exception e)
   {
    DeploymentLog.Write(e);
    throw;
   }

   return validated;
  }

  public override ClusterRoleDiskResult Execute()
  {
   var result = base.Execute() ?? new ClusterRoleDiskResult();

   try
   {
    var cluster = ClusterContext.Get(ComputerName, Credential, usePacketPrivacy: false);

    if (cluster != null)
    {
     var role = cluster.Groups.FirstOrDefault(g => g.Name.Equals(ClusterRoleName, StringComparison.OrdinalIgnoreCase));

     if (role != null && role.Resources.OfType<ClusterDisk>().FirstOrDefault(d => d.Id.Equals(ClusterDiskId, StringComparison.OrdinalIgnoreCase)) != null)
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
