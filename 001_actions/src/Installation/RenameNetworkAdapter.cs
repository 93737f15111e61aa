using System;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.Installation
{
  /// <summary>
  /// Provides the result of the <see cref="RenameNetworkAdapter"/> action.
  /// </summary>
  public class RenameNetworkAdapterResult : ManagementActionResult
  {
  }

  /// <summary>
  /// Renames the specified network adapter.
  /// </summary>
  public class RenameNetworkAdapter : ManagementAction<RenameNetworkAdapterResult>
  {
    #region -- Public Properties --

    /// <summary>
    /// The identifier of the network adapter to rename.
    /// </summary>
    public string DeviceId { get; set; }
    
    /// <summary>
    /// Gets or sets the new name of the network adapter.
    /// </summary>
    public string AdapterName { get; set; }

    #endregion

    #region -- Public Methods --

    /// <inheritdoc />
    public override bool ValidateParameters()
    {
      var result = base.ValidateParameters();

      try
      {
        // A blank DeviceId or AdapterName is logged and rethrown as ActionParameterException
        // rather than reported by returning false.
        if ( string.IsNullOrWhiteSpace( DeviceId ) )
        {
          throw new ActionParameterException( $"Parameter: {nameof( DeviceId )}" );
        }

        if ( string.IsNullOrWhiteSpace( AdapterName ) )
        {
          throw new ActionParameterException( $"Parameter: {nameof( AdapterName )}" );
        }
      }
      catch ( Exception e )
      {
        DeploymentLog.Write( e );
        throw;
      }

      return result;
    }

    /// <inheritdoc />
    public override RenameNetworkAdapterResult Execute()
    {
      var result = base.Execute() ?? new RenameNetworkAdapterResult();

      try
      {
        var service = ManagementProxy.Connect( this.ComputerName, this.Credential );
        // Both values go to the rename call exactly as validated, with no trimming, so surrounding
        // spaces in AdapterName are kept.
        service.RenameNetworkAdapter( this.DeviceId, this.AdapterName );
      }
      catch ( Exception ex )
      {
        DeploymentLog.Write( ex );
        throw;
      }

      // Succeeded is set only after the rename returns; any failure is logged and rethrown before
      // this point.
      result.State = ResultState.Succeeded;
      return result;
    }

    #endregion

    #region -- Constructor --
    #endregion
  }
}
