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
  /// Provides the result of the <see cref="StartWinServiceInstallAction"/> action.
  /// </summary>
  public class StartWinServiceInstallResult : ManagementActionResult
  {
  }

  /// <summary>
  /// Starts the specified Windows Service and waits until Service has been successfully started.
  /// </summary>
  public class StartWinServiceInstallAction : ManagementAction<StartWinServiceInstallResult>
  {
    #region -- Constants --

    /// <summary>
    /// The number of time the state of the service will be checked to have successfully reached running state.
    /// </summary>
    private const byte CheckStoppedStateWithinTimeout = 6;

    #endregion

    #region -- Public Properties --

    /// <summary>
    /// Gets or sets the name of the Windows Service to change.
    /// </summary>
    /// <remarks>This parameter is case-insensitive.</remarks>
    public string ServiceName { get; set; }

    /// <summary>
    /// Gets or sets the time allowed for the Windows Service to reach the desired state.
    /// </summary>
    /// <remarks>
    /// Starting a Windows Service is split into six separate attempts;
    /// each lasts Timeout/6.
    /// As soon as the Windows Service has reached running state the action ends.
    /// </remarks>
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
    public override StartWinServiceInstallResult Execute()
    {
      var result = base.Execute() ?? new StartWinServiceInstallResult();

      try
      {
        var service = ManagementProxy.Connect( this.ComputerName, this.Credential );
        var winService = service.GetWinService( this.ServiceName );

        // A pending or paused service is rejected before any start request is sent; the message
        // carries its name and current state.
        if ( winService.InPendingSate || winService.State == System.ServiceProcess.ServiceControllerStatus.Paused )
        {
          throw new InvalidOperationException( string.Format( Resources.WinServiceInvalidSate, winService.Name, winService.State ) );
        }

        // An already running service is left alone and the action succeeds at once.
        if (winService.State != System.ServiceProcess.ServiceControllerStatus.Running)
        {
          service.StartWinService( winService.Name );
          // Timeout is split into six equal slices by integer tick division, e.g. 60 seconds gives
          // six 10-second waits; a zero Timeout gives zero-length waits.
          var attemptsTimeout = new TimeSpan (this.Timeout.Ticks / CheckStoppedStateWithinTimeout);
          for (int i = 1; i <= CheckStoppedStateWithinTimeout; i++)
          {
            // A false result means Running was not reached within this slice.
            if (!service.WaitForWinServiceState(
              winService.Name,
              System.ServiceProcess.ServiceControllerStatus.Running,
              attemptsTimeout)
            )
            {
              if (i == CheckStoppedStateWithinTimeout)
              {
                // After the sixth missed slice, the message reports the whole Timeout in seconds,
                // not one slice.
                throw new TimeoutException( string.Format( Resources.WinServiceOperationTimeout, winService.Name, "Start", this.Timeout.TotalSeconds ) );
              }
              else
              {
                // Check whether the service has entered a "not started" state, in which case exit this loop because it will never start.
                winService = service.GetWinService(this.ServiceName);
                // Any state other than Stopped, including one still pending, moves on to the next
                // slice.
                if (winService.State == System.ServiceProcess.ServiceControllerStatus.Stopped)
                {
                  throw new InvalidOperationException( string.Format( Resources.WinServiceInvalidSate, winService.Name, winService.State ) );
                }
              }
            }
          }
        }
      }
      catch ( Exception ex )
      {
        DeploymentLog.Write( ex );
        throw;
      }

      result.State = ResultState.Succeeded;
      return result;
    }
    #endregion
  }
}
