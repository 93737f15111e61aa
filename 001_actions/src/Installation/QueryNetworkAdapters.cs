using System;
using EvveVex.Integrations.Common.Management;
using EvveVex.Integrations.Common.Management.root.CIMV2;
using EvveVex.Integrations.Common.Management.root.standardcimv2;
using EvveVex.SmartDeployment.Common.Entity;
using System.Collections.Generic;
using System.Linq;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.Installation
{
  /// <summary>
  /// Provides the result of the <see cref="QueryNetworkAdapters"/> action.
  /// </summary>
  public class QueryNetworkAdaptersResult : ManagementActionResult
  {
    #region -- Public Properties --

    /// <summary>
    /// Gets or sets the list of adapters installed on the remote computer.
    /// </summary>
    public IEnumerable<MSFT_NetAdapter> Adapters { get; set; }
    
    /// <summary>
    /// Gets or sets information about the IP configuration of each network adapter.
    /// </summary>
    public IEnumerable<NetIpConfiguration> AdaptersNetIpConfiguration { get; set; }
    
    /// <summary>
    /// Gets or sets the list of adapters installed on the remote computer (WMI WIN32_NetworkAdapter).
    /// </summary>
    public IEnumerable<Tuple<Win32_NetworkAdapter, Win32_NetworkAdapterConfiguration>> LegacyAdapters { get; set; }
    
    #endregion
  }

  /// <summary>
  /// Retrieves the network adapters installed in the computer.
  /// </summary>
  public class QueryNetworkAdapters : ManagementAction<QueryNetworkAdaptersResult>
  {
    #region -- Public Methods --

    /// <inheritdoc />
    public override QueryNetworkAdaptersResult Execute()
    {
      var result = base.Execute() ?? new QueryNetworkAdaptersResult();
      try
      {
        var service = ManagementProxy.Connect(ComputerName, Credential);
        result.Adapters = service.GetInstances<MSFT_NetAdapter>();
        // Select is deferred, so GetNetIpConfiguration runs per adapter only when a caller
        // enumerates this sequence, outside this try block, and again on every enumeration.
        result.AdaptersNetIpConfiguration = result.Adapters.Select(a => service.GetNetIpConfiguration(a.InterfaceIndex));
        // Each legacy adapter is paired with its first associated configuration; First throws if
        // an adapter has none, and like the line above this runs only on enumeration.
        result.LegacyAdapters = service.GetInstances<Win32_NetworkAdapter>().Select(a =>
          new Tuple<Win32_NetworkAdapter, Win32_NetworkAdapterConfiguration>(a, service.GetAssociators<Win32_NetworkAdapterConfiguration>(a.Path).First()));
      }
      catch (Exception ex)
      {
        DeploymentLog.Write(ex);
        throw;
      }

      // Succeeded here means the queries were set up, not that the deferred lookups above have
      // run.
      result.State = ResultState.Succeeded;
      return result;
    }

    #endregion

    #region -- Constructor --
    #endregion
  }
}
