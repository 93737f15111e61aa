using System;
using System.Linq;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
  /// <summary>
  ///   Provides the result of the <see cref="ClientPreferredServerInstallAction" /> action.
  /// </summary>
  public class ClientPreferredServerResult : ExecutiveActionResult
  {
  }

  /// <summary>
  ///   Sets the preferred server to access volumes in the Client Host.
  /// </summary>
  public class ClientPreferredServerInstallAction : ExecutiveAction<ClientPreferredServerResult>
  {
    #region -- Public Properties --

    /// <summary>
    ///   Gets or sets the Client Host (e.g.: Hyper-V Host) identifier.
    /// </summary>
    public string ClientId { get; set; }
    
    /// <summary>
    ///   Gets or sets the Server host identifier to prefer.
    /// </summary>
    public string ServerId { get; set; }
    #endregion

    #region -- Public Methods --

    /// <inheritdoc />
    public override bool ValidateParameters()
    {
      var result = base.ValidateParameters();

      try
      {
        if (string.IsNullOrWhiteSpace( ClientId ))
        {
          throw new ActionParameterException( $"Parameter: {nameof( ClientId )}" );
        }
        
        if (string.IsNullOrWhiteSpace( ServerId ))
        {
          throw new ActionParameterException( $"Parameter: {nameof( ServerId )}" );
        }
      }
      catch (Exception e)
      {
        DeploymentLog.Write( e );
        throw;
      }
      return result;
    }

    /// <inheritdoc />
    public override ClientPreferredServerResult Execute()
    {
      var result = base.Execute() ?? new ClientPreferredServerResult();

      try
      {
        var sanPs = ServiceProxy.Connect( ComputerName, Credential ).StorageProxy;
        // First throws InvalidOperationException when no client's Id matches ClientId, ignoring
        // case; that exception is logged and rethrown below.
        var client = sanPs.GetClients().First( c => c.Id.Equals( ClientId, StringComparison.OrdinalIgnoreCase ) );
        
        // The client's current host name, description and type are passed back unchanged, so only
        // the path policy changes, to Single, with ServerId as the only preferred server.
        sanPs.SetClientProperties(
          client.Id,
          client.HostName,
          client.Description,
          client.Type,
          EvveVex.Executive.PathPolicy.Single,
          new[] { ServerId }
        );
        
        // Succeeded is set only after SetClientProperties returns without throwing.
        result.State = ResultState.Succeeded;
      }
      catch (Exception e)
      {
        DeploymentLog.Write( e );
        throw;
      }

      return result;
    }

    #endregion
  }
}
