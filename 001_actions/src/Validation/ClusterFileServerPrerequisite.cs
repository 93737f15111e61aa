/*
 * Checks that the cluster on ComputerName has a file server with the given Name, compared ignoring
 * case, and, when AddressList is given, that its addresses match. ValidateParameters rejects a
 * blank Name and, if AddressList is set, an empty list, a null entry or a duplicate. Execute sets
 * Successful when the server is found and either no addresses were given or the address comparison
 * holds.
 */
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Linq;
using System.Net;

namespace EvveVex.SmartDeployment.Actions.Validation
{
 public class ClusterFileServerPrerequisite : RemotePrerequisite<ClusterFileServerResult>
 {
  public string Name { get; set; }

  public IPAddress[] AddressList { get; set; }

  public override Boolean ValidateParameters()
  {
   var validated = base.ValidateParameters();

   try
   {
    if (String.IsNullOrWhiteSpace(Name))
    {
     throw new ActionParameterException("Parameter: Name");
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

  public override ClusterFileServerResult Execute()
  {
   var result = base.Execute() ?? new ClusterFileServerResult();

   try
   {
    var cluster = ClusterContext.Get(ComputerName, Credential, usePacketPrivacy: false);

    if (cluster != null)
    {
     var fileServer = cluster.FileServers.FirstOrDefault(g => g.Name.Equals(Name, StringComparison.OrdinalIgnoreCase));

     if (fileServer != null)
     {
      // The address test counts the overlap between AddressList and the server's addresses and
      // needs it to equal the server's address count: a server with A and B and a list of A, B and
      // C gives 2 == 2 and passes, while a list of only A gives 1 != 2 and fails.
      if (AddressList == null || AddressList.Length == 0)
      {
       result.State = ResultState.Successful;
      }
      else if (AddressList.Distinct().Intersect(fileServer.IpAddresses.Select(ip => ip.IpAddress)).Count() == fileServer.IpAddresses.Count())
      {
       result.State = ResultState.Successful;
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
