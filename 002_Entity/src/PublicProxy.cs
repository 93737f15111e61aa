/*
 * Gives one call that empties the management, cluster management, service and SQL Server proxy
 * caches, in that order.
 */
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Management;
using EvveVex.SmartDeployment.Common.SqlServer;

namespace EvveVex.SmartDeployment.Common
{
  public static class PublicProxy
  {
      public static void DisconnectAll()
      {
          ManagementProxy.DisconnectAll();
          ClusterManagementProxy.DisconnectAll();
          ServiceProxy.DisconnectAll();
          SqlServerProxy.DisconnectAll();
      }
  }
}
