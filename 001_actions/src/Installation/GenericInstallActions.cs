/*
 * Deployment actions that each carry out one step on a target computer, chosen by ComputerName and
 * Credential: activate a power plan, run a bundled PowerShell script, add a server feature, add a
 * service dependency, or rename a cluster disk. Each action follows the same shape.
 * ValidateParameters adds required-property checks to the base checks and throws
 * ActionParameterException. Execute starts from base.Execute() or a fresh result and does the work
 * through ManagementProxy, ClusterContext or child actions such as ProcessInstallAction. Any
 * exception is logged and rethrown, so a returned result is marked Successful only after the work
 * has finished.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.DirectoryServices;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Linq;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;
using EvveVex.SmartDeployment.Common.Entity;
using System.IO;
using System.Security.Principal;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.Integrations.Common.Management;
using EvveVex.SmartDeployment.Common;
using EvveVex.Integrations.Common.Management.root.CIMV2;
using System.ServiceProcess;
using System.Reflection;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    #region ActivatePowerPlanInstall

    public class ActivatePowerPlanInstallResult : ManagementActionResult { }
    /// <summary>
    /// Makes the named power plan active on the target. It runs powercfg only when WMI reports the
    /// plan as inactive, so a repeat run changes nothing.
    /// </summary>
    public class ActivatePowerPlanInstallAction : ManagementAction<ActivatePowerPlanInstallResult>
    {
        #region Properties

        /// <summary>
        /// Used both as the key into WellKnownPowerPlan.WmiPath and as the argument appended to
        /// powercfg /setactive, so the same string must work in both places.
        /// </summary>
        public string PowerPlan { get; set; }

        #endregion

        #region Overriden members

        /// <summary>
        /// Adds a non-blank PowerPlan check on top of the base checks. The failure is written to
        /// the deployment log before it propagates.
        /// </summary>
        public override bool ValidateParameters()
        {
            var ret = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(PowerPlan))
                {
                    throw new ActionParameterException("Parameter: PowerPlan");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return ret;
        }

        public override ActivatePowerPlanInstallResult Execute()
        {
            // base.Execute may return null, in which case a fresh result is used. The state is set
            // only after the try block, so any error propagates instead of returning a result.
            var ret = base.Execute() ?? new ActivatePowerPlanInstallResult();

            try
            {
                var management = ManagementProxy.Connect(ComputerName, Credential);
                // Translates the plan key into the WMI path that IsPowerPlanActive expects.
                var powerPlanPath = WellKnownPowerPlan.WmiPath[PowerPlan];

                if (!management.IsPowerPlanActive(powerPlanPath))
                {
                    // Alter the power plan.
                    ActivatePowerPlan();
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            ret.State = ResultState.Successful;

            return ret;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Runs powercfg through ProcessInstallAction on the same computer with the same
        /// credential. Any result other than Successful becomes an InternalActionException that
        /// names ProcessInstallAction.
        /// </summary>
        private void ActivatePowerPlan()
        {
            var action = new ProcessInstallAction
            {
                ComputerName = ComputerName,
                Credential = Credential,
                CommandLine = "powercfg /setactive " + PowerPlan
            };
            if (action.Execute().State != ResultState.Successful)
            {
                throw new InternalActionException(string.Format(Resources.InternalActionException, action.GetType().Name));
            }
        }

        #endregion
    }

    #endregion

    #region PowerShellExecute

    public class PowerShellExecuteResult : RemoteActionResult { }
    /// <summary>
    /// Runs a script shipped in the PowerShell folder beside this assembly, passing named and
    /// switch parameters. A remote target gets a temporary copy in C:\Windows\Temp, which is
    /// deleted afterwards.
    /// </summary>
    public class PowerShellExecuteAction : RemoteAction<PowerShellExecuteResult>
    {
        #region Constant

        /// <summary>
        /// Remote drop folder. The same path is used to build the command line and to delete the
        /// copy in the finally block.
        /// </summary>
        private const string EmbeddedInstallPath = @"C:\Windows\Temp";

        #endregion

        #region Public fields

        /// <summary>
        /// ScriptName is a file name inside the PowerShell folder. Parameters become -Key "Value"
        /// pairs and SwitchParameters become bare -Name flags, appended in enumeration order.
        /// </summary>
        public string ScriptName;
        public Dictionary<string, string> Parameters = new Dictionary<string, string>();
        public List<string> SwitchParameters = new List<string>();

        #endregion

        #region Overriden

        public override PowerShellExecuteResult Execute()
        {
            var ret = base.Execute() ?? new PowerShellExecuteResult();

            try
            {
                string scriptsDirectory;
                // A local run uses the script where it already sits; only a remote target needs
                // the copy step.
                if (!IsLocal())
                {
                    scriptsDirectory = EmbeddedInstallPath;
                    // SkipIfExists false with Overwrite true replaces any earlier copy, so the
                    // target runs this assembly's version of the script.
                    new DistributeFileInstallAction
                    {
                        ComputerName = ComputerName,
                        Credential = Credential,
                        SourcePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "PowerShell", ScriptName),
                        DestinationPath = Path.Combine(scriptsDirectory, ScriptName),
                        SkipIfExists = false,
                        Overwrite = true
                    }.Execute();
                }
                else
                {
                    scriptsDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "PowerShell");
                }


                // Start with the command, which is always present.
                string cmd = "powershell.exe -ExecutionPolicy Bypass -Command \"& \\\"" + scriptsDirectory + "\\" + ScriptName + "\\\" ";

                // Add parameters with values.
                foreach (var kvp in Parameters)
                {
                    cmd += " -" + kvp.Key + " \\\"" + kvp.Value + "\\\" ";
                }

                // Add switch parameters (these do not receive a value).
                foreach (string s in SwitchParameters)
                {
                    cmd += " -" + s + " ";
                }

                // End 
                cmd += "\"";

                // Now run the process with the built command.
                var r = new ProcessInstallAction
                {
                    ComputerName = ComputerName,
                    Credential = Credential,
                    CommandLine = cmd
                }.Execute();

                // Only a zero return code marks success. A non-zero code returns the result in its
                // base state, and this method raises no exception for it.
                if (r.ReturnCode == 0)
                {
                    ret.State = ResultState.Successful;
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            finally
            {
                // Cleanup runs after both success and failure. Its errors are swallowed so they
                // cannot replace the script's own outcome or exception.
                if (!IsLocal())
                {
                    try
                    {
                        new DeleteFileInstallAction
                        {
                            ComputerName = ComputerName,
                            Credential = Credential,
                            Path = Path.Combine(EmbeddedInstallPath, ScriptName),
                            DeleteDirectoryIfEmpty = false
                        }.Execute();
                    }
                    catch (Exception)
                    {
                        // Do not break the entire process if cleanup fails.
                    }
                }
            }

            return ret;
        }

        #endregion
    }
    #endregion

    #region ServerFeatureInstall

    public class ServerFeatureResult : ManagementActionResult
    {
        /// <summary>
        /// Copied from the out value of AddServerComponent. The action reports that a restart is
        /// needed but does not restart the machine.
        /// </summary>
        public bool RestartRequired { get; set; }
    }
    /// <summary>
    /// Adds Feature to the target through ManagementProxy and reports whether a restart is
    /// required.
    /// </summary>
    public class ServerFeatureInstallAction : ManagementAction<ServerFeatureResult>
    {
        #region Properties

        public ServerComponent Feature { get; set; }

        #endregion

        #region Overriden members

        public override ServerFeatureResult Execute()
        {
            var ret = base.Execute() ?? new ServerFeatureResult();

            try
            {
                var management = ManagementProxy.Connect(ComputerName, Credential);
                management.AddServerComponent(Feature, true, out bool restartRequired);
                ret.RestartRequired = restartRequired;
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            ret.State = ResultState.Successful;

            return ret;
        }

        #endregion
    }

    #endregion

    #region AddServiceDependency

    public class AddServiceDependenciesInstallResult : ManagementActionResult { }
    /// <summary>
    /// Appends Dependency to the dependency list of ServiceName on the target unless it is already
    /// present, so repeat runs leave the service unchanged.
    /// </summary>
    public class AddServiceDependencyInstallAction : ManagementAction<AddServiceDependenciesInstallResult>
    {
        #region Properties

        public string ServiceName { get; set; }

        public string Dependency { get; set; }
        
        /// <summary>
        /// When true, a missing service ends the action as Successful with nothing changed. When
        /// false, a missing service throws.
        /// </summary>
        public bool SkipIfServiceNotFound { get; set; }

        #endregion

        #region Overriden members

        /// <summary>
        /// Both ServiceName and Dependency must be non-blank. ServiceName is checked first, so when
        /// both are blank only its error is reported.
        /// </summary>
        public override bool ValidateParameters()
        {
            var ret = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(ServiceName))
                {
                    throw new ActionParameterException("Parameter: ServiceName");
                }
                if (string.IsNullOrWhiteSpace(Dependency))
                {
                    throw new ActionParameterException("Parameter: Dependency");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return ret;
        }

        public override AddServiceDependenciesInstallResult Execute()
        {
            AddServiceDependenciesInstallResult ret = base.Execute() ?? new AddServiceDependenciesInstallResult();

            try
            {
                var management = ManagementProxy.Connect(ComputerName, Credential);

                // Escapes the name for the WMI query filter: each backslash is doubled and each
                // single quote gets a backslash, so a\b becomes Name='a\\b'.
                var escapedServiceName = (ServiceName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                var tmp = management.GetWinServices($"Name='{escapedServiceName}'");
                if (tmp.FirstOrDefault() == null)
                {
                    if (!SkipIfServiceNotFound)
                    {
                        throw new InvalidOperationException($"Service '{ServiceName}' cannot be found.");
                    }
                }
                else
                {
                    // The current list is read as names from GetWinServiceDependencies. The
                    // membership test ignores case, so adding "rpcss" to a list holding "RpcSs" is
                    // skipped.
                    var dependentServices = management.GetWinServiceDependencies(ServiceName).Select(s => s.Name).ToArray();
                    if (dependentServices.Contains(Dependency, StringComparer.OrdinalIgnoreCase) == false)
                    {
                        var service = management.GetWinService(ServiceName);
                        // The existing names are kept and Dependency is added last, so the whole
                        // list is written back rather than just the new entry.
                        management.ChangeWinService(service.Name, dependencies: dependentServices.Concat(new[] { Dependency }).ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            ret.State = ResultState.Successful;

            return ret;
        }

        #endregion
    }

    #endregion

    #region ClusterDiskRenameInstall

    public class ClusterDiskRenameInstallResult : RemoteActionResult { }
    /// <summary>
    /// Renames a cluster disk, found by its Id among the group disks and shared volumes of the
    /// target's cluster, to Name.
    /// </summary>
    public class ClusterDiskRenameInstallAction : RemoteAction<ClusterDiskRenameInstallResult>
    {
        #region Properties

        public string ClusterDiskId { get; set; }

        public string Name { get; set; }

        #endregion

        #region Overriden members

        public override bool ValidateParameters()
        {
            bool ret = base.ValidateParameters();

            try
            {
                //  CLusterDiskId can be in number format or disk UUID
                long clusterDiskIdInLongFormat;
                Guid clusterDiskIdInUuidFormat;
                // The Id must parse either as a whole number such as 12 or as a GUID. Anything
                // else, including null, is rejected before Execute.
                if (!(long.TryParse(ClusterDiskId, out clusterDiskIdInLongFormat) || Guid.TryParse(ClusterDiskId, out clusterDiskIdInUuidFormat)))
                {
                    throw new ActionParameterException("Parameter: ClusterDiskId");
                }
                if (string.IsNullOrWhiteSpace(Name))
                {
                    throw new ActionParameterException("Parameter: Name");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return ret;
        }

        public override ClusterDiskRenameInstallResult Execute()
        {
            ClusterDiskRenameInstallResult ret = base.Execute() ?? new ClusterDiskRenameInstallResult();

            try
            {
                // Get  Cluster.
                Cluster cluster = ClusterContext.Get(ComputerName, Credential, false);
                // A missing cluster ends the action with an exception, which the catch below logs
                // and rethrows.
                if (cluster == null)
                {
                    throw new NullReferenceException();
                }

                // Find the disk among the group disks and the shared volumes.
                ClusterDisk clusterResource = cluster.Groups.SelectMany(g => g.Disks).Concat(cluster.SharedVolumes).First(d => d.Id.Equals(ClusterDiskId, StringComparison.OrdinalIgnoreCase));

                // clusterResource comes from First, which throws when no group disk or shared
                // volume has a matching Id. The Id is compared ignoring case, so GUID letter case
                // does not matter, and the catch logs and rethrows that failure too.
                ClusterContext.RenameResource(ComputerName, Credential, clusterResource, Name);
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            ret.State = ResultState.Successful;

            return ret;
        }

        #endregion
    }
    #endregion

    #region ClusterNodeInstall

    public class ClusterNodeInstallResult : PowerShellActionResult
    {
    }
    #endregion

}
