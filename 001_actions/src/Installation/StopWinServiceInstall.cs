using System;
using EvveVex.Integrations.Common.Management.root.CIMV2;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;
using EvveVex.SmartDeployment.Actions.Properties;

namespace EvveVex.SmartDeployment.Actions.Installation
{
  /// <summary>
  /// Provides the result of the <see cref="StopWinServiceInstallAction"/> action.
  /// </summary>
  public class StopWinServiceInstallResult : ManagementActionResult
  {
  }

  /// <summary>
  /// Stops the specified Windows Service and waits until Service has been successfully stopped.
  /// </summary>
  public class StopWinServiceInstallAction : ManagementAction<StopWinServiceInstallResult>
  {
    #region -- Public Properties --

    /// <summary>
    /// Gets or sets the name of the Windows Service to change.
    /// </summary>
    /// <remarks>This parameter is case-insensitive.</remarks>
    public string ServiceName { get; set; }

    /// <summary>
    /// Gets or sets the time allowed for the Windows Service to stop.
    /// </summary>
    public TimeSpan Timeout { get; set; }
    #endregion
    
    #region -- Public Methods --

    /// <inheritdoc />
    public override bool ValidateParameters()
    {
      var result = base.ValidateParameters();

      try
      {
        if ( string.IsNullOrWhiteSpace( this.ServiceName ) )
        {
          throw new ActionParameterException( $"Parameter: {nameof( this.ServiceName )}" );
        }
      }
      catch ( Exception ex )
      {
        DeploymentLog.Write( ex );
        throw;
      }

      return result;
    }

    /// <inheritdoc />
    public override StopWinServiceInstallResult Execute()
    {
      var result = base.Execute() ?? new StopWinServiceInstallResult();

      try
      {
        var service = ManagementProxy.Connect( this.ComputerName, this.Credential );
        var winService = service.GetWinService( this.ServiceName );

        // A pending service is rejected; a paused one is not and is sent a stop request.
        if ( winService.InPendingSate )
        {
          throw new InvalidOperationException( string.Format( Resources.WinServiceInvalidSate, winService.Name, winService.State ) );
        }

        // An already stopped service gets no request and the action succeeds at once.
        if (winService.State != System.ServiceProcess.ServiceControllerStatus.Stopped)
        {
          service.StopWinService( winService.Name );
          // Unlike the start action, the whole Timeout is a single wait with no intermediate state
          // check in between.
          if ( !service.WaitForWinServiceState(
            winService.Name,
            System.ServiceProcess.ServiceControllerStatus.Stopped,
            this.Timeout ) )
          {
            // The message reports Timeout.TotalSeconds, e.g. 30 for a 30-second TimeSpan.
            throw new TimeoutException( string.Format( Resources.WinServiceOperationTimeout, winService.Name, "Stop", this.Timeout.TotalSeconds ) );
          }
        }
      }
      catch ( Exception ex )
      {
        DeploymentLog.Write( ex );
        throw;
      }

      // Succeeded is set only after the stop and the wait finish without throwing.
      result.State = ResultState.Succeeded;
      return result;
    }

    #endregion

    #region -- Constructor --
    #endregion
  }
}
