/*
 * Connects to the service on ComputerName, finds the server group flagged as our group, and
 * records its id and alias together with the id, host name and product details of each server in
 * that group. The result is marked Successful once the data is gathered; First throws when no
 * group is flagged, and that, like any other error, is logged and rethrown.
 */
using EvveVex.Executive;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvveVex.SmartDeployment.Actions.Validation
{
 public class CollectDataPrerequisite : ExecutivePrerequisite<CollectDataResult>
 {
  public override CollectDataResult Execute()
  {
   var result = base.Execute() ?? new CollectDataResult();

   try
   {
    var proxy = ServiceProxy.Connect(ComputerName, Credential).StorageProxy;

    var ourGroup = proxy.GetServerGroups().First(g => g.OurGroup);

    result.ServerGroup = new ServerGroupData
    {
     Id = ourGroup.Id,
     Alias = ourGroup.Alias
    };

    IEnumerable<ServerHostData> servers = proxy.GetServers().Where(s => s.GroupId.Equals(ourGroup.Id));

    result.Servers = servers.Select(s => new ServerData
    {
     Id = s.Id,
     HostName = s.HostName,
     ProductBuild = s.ProductBuild,
     ProductName = s.ProductName,
     ProductType = s.ProductType
    })
    .ToArray();

    result.State = ResultState.Successful;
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
