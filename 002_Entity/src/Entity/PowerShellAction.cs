/*
 * Runs an action as a PowerShell script. Execute reads the script from Location or from a file
 * found by FindLocation, then invokes it in a new runspace with the action itself passed as the
 * "action" parameter and with the listed modules imported. The first output object of type
 * TResultType becomes the result. Failures are logged through DeploymentLog and rethrown.
 */
#region Usings

using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Properties;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Reflection;

#endregion

namespace EvveVex.SmartDeployment.Common.Entity
{
    /// <summary>
    /// Representation of a power shell action.
    /// </summary>
    public abstract class PowerShellAction : PowerShellAction<IPowerShellActionResult>, IPowerShellAction
    {
        protected PowerShellAction()
        {
        }
    }

    /// <summary>
    /// Representation of a power shell action.
    /// </summary>
    /// <typeparam name="TResultType">Action result type. <seealso cref="IActionResult"/></typeparam>
    public abstract class PowerShellAction<TResultType> : Action<TResultType>, IPowerShellAction<TResultType> where TResultType : IPowerShellActionResult
    {
        /// <summary>
        /// Power shell code file locaton.
        /// </summary>
        public string Location { get; set; }
        /// <summary>
        /// Modules to import into the runspace; ValidateParameters replaces null with an empty
        /// list.
        /// </summary>
        public IList<Module> ModuleList { get; set; }

        public override bool ValidateParameters()
        {
            var isValid = base.ValidateParameters();
            try
            {
                if (ModuleList == null)
                {
                    ModuleList = new List<Module>();
                }
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);
                throw;
            }
            return isValid;
        }

        public override TResultType Execute()
        {
            // The base calls the virtual ValidateParameters, which runs this class's override and
            // fills a null ModuleList. A false result throws ActionParameterException. The base's
            // return value is discarded.
            base.Execute();
            TResultType result;
            string scriptCode;
            try
            {
                // A non-blank Location that is not a directory is read directly, so a missing file
                // there throws instead of being searched for. When FindLocation finds nothing, it
                // returns null and the read throws.
                scriptCode = File.ReadAllText(!String.IsNullOrWhiteSpace(Location) && !Directory.Exists(Location) ? Location : FindLocation());
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);
                throw;
            }

            // The second argument makes the text run as a script rather than be looked up as a
            // command name.
            var command = new Command(scriptCode, true);
            command.Parameters.Add("action", this);
            try
            {
                var state = InitialSessionState.CreateDefault();
                if (ModuleList != null)
                {
                    foreach (var module in ModuleList)
                    {
                        // Numbers cast into Module that match no member are skipped.
                        if (Enum.IsDefined(typeof(Module), module))
                        {
                            // FailoverClusters and all its aliases share one value, so each of
                            // them imports "FailoverClusters"; other members import by their enum
                            // name, e.g. ServerManager.
                            state.ImportPSModule(new string[] { module == Module.FailoverClusters ? "FailoverClusters" : Enum.GetName(typeof(Module), module) });
                        }
                    }
                }
                // A module that fails to load then makes Open throw.
                state.ThrowOnRunspaceOpenError = true;
                using (var runspace = RunspaceFactory.CreateRunspace(state))
                {
                    runspace.Open();
                    using (var pipeline = runspace.CreatePipeline())
                    {
                        pipeline.Commands.Add(command);
                        // Output is matched on its unwrapped BaseObject. When nothing matches, the
                        // result is the default value, which the next check turns into
                        // ActionResultNotFoundException.
                        result = (TResultType)pipeline.Invoke().Select(i => i.BaseObject).FirstOrDefault(i => i is TResultType);
                    }
                    if (Equals(result, default(TResultType)))
                    {
                        throw new ActionResultNotFoundException(String.Format(Resources.ActionResultNotFoundException, this));
                    }
                }
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);
                throw;
            }
            return result;
        }

        string FindLocation()
        {
            if (File.Exists(Location))
            {
                return Location;
            }
            // Candidate directories start with the working directory, then Location if it is a
            // directory, then the folders of the entry, calling and executing assemblies; null
            // assemblies and case-insensitive duplicates are skipped.
            var locationList = new List<string> { "." };
            if (Directory.Exists(Location))
            {
                locationList.Add(Location);
            }

            var assemblyList = new List<Func<Assembly>> {
                Assembly.GetEntryAssembly,
                Assembly.GetCallingAssembly,
                Assembly.GetExecutingAssembly };
            foreach (var assembly in assemblyList)
            {
                var currentAssembly = assembly();
                if (currentAssembly == null)
                {
                    continue;
                }
                var assemblyLocation = Path.GetDirectoryName(currentAssembly.Location);
                if (assemblyLocation != null && !locationList.Contains(assemblyLocation, StringComparer.OrdinalIgnoreCase))
                {
                    locationList.Add(assemblyLocation);
                }
            }

            // Each directory is tried as is and with a PowerShell subfolder. E.g. for class
            // DiskCheck and directory D, the checks are D\DiskCheck.ps1 and then
            // D\PowerShell\DiskCheck.ps1, and the first existing file wins.
            var directoryList = locationList.SelectMany(l => new[] { l, Path.Combine(l, "PowerShell") });
            var fileName = String.Format("{0}.ps1", GetType().Name);
            return directoryList.Select(l => Path.Combine(l, fileName)).FirstOrDefault(File.Exists);
        }
    }
}
