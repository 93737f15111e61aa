/*
 * Checks that the cluster on ComputerName has the expected Name, nodes and, optionally, core IP
 * addresses, connecting with packet privacy only when UsePacketPrivacy is set. ValidateParameters
 * requires a non-blank Name, a non-empty NodeList with no blank entries or duplicates ignoring
 * case, and, if AddressList is given, a non-empty list without null or repeated entries. Whenever
 * a cluster is returned, Execute copies its name, FQDN, domain and node names into the result,
 * then sets Successful only if the name, node and address checks all pass.
 */
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Linq;
using System.Net;

namespace EvveVex.SmartDeployment.Actions.Validation
{
 public class ClusterPrerequisite : RemotePrerequisite<ClusterResult>
 {
  public String Name { get; set; }

  public String[] NodeList { get; set; }

  public IPAddress[] AddressList { get; set; }

  public Boolean UsePacketPrivacy { get; set; }

  public override Boolean ValidateParameters()
  {
   var validated = base.ValidateParameters();

   try
   {
    if (String.IsNullOrWhiteSpace(Name))
    {
     throw new ActionParameterException("Parameter: Name");
    }

    if (NodeList == null || NodeList.Length == 0 || NodeList.Any(String.IsNullOrWhiteSpace) || NodeList.Distinct(StringComparer.OrdinalIgnoreCase).Count() != NodeList.Length)
    {
     throw new ActionParameterException("Parameter: NodeList");
    }

    if (AddressList != null)
    {
     if (AddressList.Length == 0 || AddressList.Any(ip => ip == null) || AddressList.Distinct().Count() != AddressList.Length)
     {
      throw new ActionParameterException("Parameter: AddressList");
     }
    }
   }
   catch (Exception e)
   {
    DeploymentLog.Write(e);
    throw;
   }

   return validated;
  }

  public override ClusterResult Execute()
  {
   var result = base.Execute() ?? new ClusterResult();

   try
   {
    var cluster = ClusterContext.Get(ComputerName, Credential, UsePacketPrivacy);

    if (cluster != null)
    {
     result.ActualName = cluster.Name;
     result.Fqdn = cluster.Fqdn;
     result.Domain = cluster.Domain;
     result.Nodes = cluster.Nodes.Select(n => n.Name).ToArray();

     if (cluster.Name.Equals(Name, StringComparison.OrdinalIgnoreCase))
     {
      // Each entry is cut before its first dot, so node1.domain and node1 both become node1; the
      // node check passes when these cover every cluster node, 2 of 2 for example, even if
      // NodeList also names extra hosts.
      var nodes = NodeList.Select(n => n.Split('.')[0]).Distinct(StringComparer.OrdinalIgnoreCase);

      if (nodes.Intersect(cluster.Nodes.Select(n => n.Name), StringComparer.OrdinalIgnoreCase).Count() == cluster.Nodes.Count())
      {
       if (AddressList == null || AddressList.Length == 0)
       {
        result.State = ResultState.Successful;
       }
       else if (AddressList.Distinct().Intersect(cluster.Core.IpAddresses.Select(ip => ip.IpAddress)).Count() == cluster.Core.IpAddresses.Count())
       {
        result.State = ResultState.Successful;
       }
      }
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
