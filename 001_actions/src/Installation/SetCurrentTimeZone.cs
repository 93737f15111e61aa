/*
 * Sets a remote computer's time zone by running tzutil.exe through PowerShell as a
 * ProcessInstallAction. ValidateParameters rejects a blank TimeZoneId, and Execute builds and runs
 * the command line. The result is marked Succeeded only if the process action succeeds; any
 * failure is logged and rethrown.
 */
using System;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
  /// <summary>
  /// Provides the result of the <see cref="SetCurrentTimeZone"/> action.
  /// </summary>
  public class SetCurrentTimeZoneResult : ManagementActionResult
  {
  }

  /// <summary>
  /// Sets the current time zone in a computer.
  /// </summary>
  public class SetCurrentTimeZone : ManagementAction<SetCurrentTimeZoneResult>
  {
    #region -- Public Properties --

    /// <summary>
    /// Gets or sets the identifier of the new time zone.
    /// </summary>
    /// <remarks>See https://technet.microsoft.com/en-us/library/ff793945(v=ws.11).aspx for additional information.</remarks>
    public string TimeZoneId { get; set; }

    #endregion

    #region -- Public Methods --

    /// <inheritdoc />
    public override bool ValidateParameters()
    {
      // The base result is returned unchanged; this override only adds the TimeZoneId check, which
      // throws rather than returning false.
      var result = base.ValidateParameters();

      try
      {
        if ( string.IsNullOrWhiteSpace( this.TimeZoneId ) )
        {
          throw new ActionParameterException( $"Parameter: {nameof( this.TimeZoneId )}" );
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
    public override SetCurrentTimeZoneResult Execute()
    {
      // The base Execute may return null, so a fresh result is created in that case.
      var result = base.Execute() ?? new SetCurrentTimeZoneResult();

      try
      {
        // Doubling single quotes keeps the id inside the single-quoted PowerShell literal, e.g.
        // A'B becomes A''B. Removing double quotes keeps the id from ending the outer quoted
        // command.
        var quotedTimeZoneId = ( TimeZoneId ?? string.Empty ).Replace( "'", "''" ).Replace( "\"", string.Empty );

        var process = new ProcessInstallAction
        {
          ComputerName = ComputerName,
          Credential = Credential,
          CommandLine = "powershell.exe \"tzutil.exe /s '" + quotedTimeZoneId + "'\""
        };

        // Any state other than Succeeded becomes an InternalActionException, so a failed run is
        // never reported as success.
        if (process.Execute().State != ResultState.Succeeded)
        {
          throw new InternalActionException( 
            string.Format( Resources.InternalActionException, nameof(ProcessInstallAction) ) 
          );
        }
      }
      catch ( Exception e )
      {
        DeploymentLog.Write( e );
        throw;
      }

      result.State = ResultState.Succeeded;
      return result;
    }

    #endregion
    
    #region -- Constructor --
    #endregion
  }
}
