using System;
using EvveVex.Integrations.Common.Management;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.Installation
{
  /// <summary>
  ///   Provides the result of the <see cref="SetNetworkAdapterBindings" /> action.
  /// </summary>
  public class SetNetworkAdapterBindingsResult : ManagementActionResult
  {
  }

  /// <summary>
  ///   Set network adapter(s) bindings.
  /// </summary>
  public class SetNetworkAdapterBindings : ManagementAction<SetNetworkAdapterBindingsResult>
  {
    #region -- Public Properties --

    /// <summary>
    ///   Gets or sets the identifier of the network adapter whose bindings will be changed.
    /// </summary>
    public string DeviceId { get; set; }

    /// <summary>
    ///   Gets or sets the binding components to change.
    /// </summary>
    public string[] Bindings { get; set; }

    /// <summary>
    ///   Gets or sets a value indicating whether the bindings should be enabled or disabled.
    /// </summary>
    public bool Enable { get; set; }

    #endregion

    #region -- Public Methods --

    /// <inheritdoc />
    public override bool ValidateParameters()
    {
      var result = base.ValidateParameters();

      try
      {
        // Only DeviceId is checked; Bindings may be null or empty and is passed on as is.
        if ( string.IsNullOrWhiteSpace( this.DeviceId ) )
        {
          throw new ActionParameterException( $"Parameter: {nameof( this.DeviceId )}" );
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
    public override SetNetworkAdapterBindingsResult Execute()
    {
      var result = base.Execute() ?? new SetNetworkAdapterBindingsResult();

      try
      {
        var service = ManagementProxy.Connect( this.ComputerName, this.Credential );
        // One call applies Enable to every component in Bindings; Enable defaults to false, so
        // leaving it unset disables them.
        service.SetNetworkAdapterBindings( this.DeviceId, this.Bindings, this.Enable );
      }
      catch ( Exception ex )
      {
        DeploymentLog.Write( ex );
        throw;
      }

      // Succeeded is set only after the call returns without throwing; failures are logged and
      // rethrown.
      result.State = ResultState.Succeeded;
      return result;
    }

    #endregion

    #region -- Constructor --
    #endregion
  }
}
