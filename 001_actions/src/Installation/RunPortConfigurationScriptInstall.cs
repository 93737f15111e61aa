using System;
using System.IO;
using System.Reflection;
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;
using EvveVex.SmartDeployment.Actions.Properties;

namespace EvveVex.SmartDeployment.Actions.Installation
{
  /// <summary>
  /// Provides the result of the <see cref="RunPortConfigurationScriptInstallAction"/> action.
  /// </summary>
  public class RunPortConfigurationScriptInstallResult : RemoteActionResult
  {
  }

  /// <summary>
  /// Runs the CSP Port Configuration PowerShell script on the host, distributing the bundled script (Set-iSCSIPortSettingsHost.ps1) first when embedded.
  /// </summary>
  /// <remarks>
  /// If the action is not embedded, the script will be run from the EXECUTIVE's installation path.
  /// Otherwise, the script will be copied to C:\Windows\Temp first and deleted afterwards.
  /// A log file will be saved to same folder as the script and downloaded to the output file.
  /// </remarks>
  public class RunPortConfigurationScriptInstallAction : RemoteAction<RunPortConfigurationScriptInstallResult>
  {
    #region -- Constants --

    private const string EmbeddedInstallPath = @"C:\Windows\Temp";
    
    #endregion
    
    #region -- Public Properties --

    /// <summary>
    ///   Gets or sets a value indicating whether to install the script embedded on Nodes.
    /// </summary>
    public bool Embedded { get; set; }
    
    public bool __IdentifyByName { get; set; }
    
    /// <summary>
    ///   Gets or sets the name of the network adapter to configure.
    /// </summary>
    public string AdapterName { get; set; }
    
    /// <summary>
    ///   Gets or sets the identifier of the network adapter to configure.
    /// </summary>
    public string DeviceId { get; set; }
    
    /// <summary>
    /// Gets or sets the name of the log file to write.
    /// </summary>
    public string OutputFile { get; set; }
    
    #endregion

    #region -- Public Methods --

    /// <inheritdoc />
    public override bool ValidateParameters()
    {
      var result = base.ValidateParameters();

      try
      {
        if (__IdentifyByName && string.IsNullOrWhiteSpace( AdapterName ))
        {
          throw new ActionParameterException( $"Parameter: {nameof( AdapterName )}" );
        }
        
        if (!__IdentifyByName && string.IsNullOrWhiteSpace( DeviceId ))
        {
          throw new ActionParameterException( $"Parameter: {nameof( DeviceId )}" );
        }
        
        if ( string.IsNullOrWhiteSpace( OutputFile ) )
        {
          throw new ActionParameterException( $"Parameter: {nameof(OutputFile)}" );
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
    public override RunPortConfigurationScriptInstallResult Execute()
    {
      var result = base.Execute() ?? new RunPortConfigurationScriptInstallResult();
      
      try
      {
        string installPath;
        if ( Embedded )
        {
          // Use a known, and always predictable, location within Embedded OS instances.
          installPath = EmbeddedInstallPath;

          var argDistribute = new DistributeFileInstallAction
          {
            ComputerName = ComputerName,
            Credential = Credential,
            SourcePath = Path.Combine( Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ), "PowerShell", "Set-iSCSIPortSettingsHost.ps1" ),
            DestinationPath = Path.Combine( installPath, "Set-iSCSIPortSettings.ps1" ),
            SkipIfExists = false,
            Overwrite = true
          };

          argDistribute.Execute();
        }
        else
        {
          var prereqResult = new Validation.ExecutivePrerequisite { ComputerName = ComputerName, Credential = Credential, Version = new Version(), BuildNumber = new Version() }.Execute();
          if ( prereqResult.State != ResultState.Succeeded || string.IsNullOrWhiteSpace( prereqResult.InstallPath ) )
          {
            throw new InternalActionException( 
              string.Format( Resources.InternalActionException, nameof( Validation.ExecutivePrerequisite ) ) 
            );
          }

          installPath = prereqResult.InstallPath;
        }

        string adapterIdentifier;
        if (__IdentifyByName)
        {
          adapterIdentifier = AdapterName;
        }
        else
        {
          var service = ManagementProxy.Connect( ComputerName, Credential );
          adapterIdentifier = service.GetNetworkAdapterName( DeviceId );
        }

        var quotedIdentifier = "'" + ( adapterIdentifier ?? string.Empty ).Replace( "'", "''" ).Replace( "\"", string.Empty ) + "'";
        
        var install = new ProcessInstallAction
        {
          ComputerName = ComputerName,
          Credential = Credential,
          CommandLine = "powershell.exe -Command \"& \\\"" + installPath + "\\Set-iSCSIPortSettings.ps1\\\" -adapterIdentifier " + quotedIdentifier + " -Force \""
        };

        if ( install.Execute().State != ResultState.Succeeded )
        {
          throw new InternalActionException( 
            string.Format( Resources.InternalActionException, nameof(ProcessInstallAction) ) 
          );
        }
        
        var download = new DownloadFileInstallAction
        {
          ComputerName = ComputerName,
          Credential = Credential,
          SourcePath = Path.Combine( installPath, "Set-iSCSIPortSettingsLog.txt"),
          DestinationPath = OutputFile,
          SkipIfExists = false,
          Overwrite = true
        };

        download.Execute();
      }
      catch ( Exception e )
      {
        DeploymentLog.Write( e );
        throw;
      }
      finally
      {
        // Try removing the copied script from C:\Windows\Temp; but just carry out the action even if it fails.
        if ( Embedded)
        {
          try
          {
            new DeleteFileInstallAction
            {
              ComputerName = ComputerName,
              Credential = Credential,
              Path = Path.Combine( EmbeddedInstallPath, "Set-iSCSIPortSettings.ps1" ),
              DeleteDirectoryIfEmpty = false
            }.Execute();
          }
          catch
          {
            // ignored
          }
        }
      }

      result.State = ResultState.Succeeded;
      return result;
    }

    #endregion
    
    #region -- Constructor --
    #endregion
  }
}
