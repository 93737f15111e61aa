/*
 * Checks and defaults the parameters for a PowerShell action that sets up a clustered file server.
 * The script runs only when a prerequisite check does not report completion. ValidateParameters
 * fills in ClusterName and adds the FailoverClustering module, and Execute then passes ClusterName
 * on, so validation is expected to run first. Either method logs any exception and rethrows it.
 */
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class ClusterFileServerInstallResult : PowerShellActionResult { }

    public class ClusterFileServerInstallAction : PowerShellAction<ClusterFileServerInstallResult>
    {
        public string Name { get; set; }

        public string ClusterName { get; set; }

        public IPAddress[] AddressList { get; set; }

        public string[] IgnoreNetworkList { get; set; }

        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(Name))
                {
                    throw new ActionParameterException("Parameter: Name");
                }

                if (AddressList != null)
                {
                    if (AddressList.Length == 0 ||
                        AddressList.Any(ip => ip == null) ||
                        AddressList.Distinct().Count() != AddressList.Length)
                    {
                        throw new ActionParameterException("Parameter: AddressList");
                    }
                }

                if (IgnoreNetworkList != null)
                {
                    // IgnoreNetworkList follows the same rule as AddressList. Duplicates use
                    // default string equality, so names that differ only in case count as
                    // distinct.
                    if (IgnoreNetworkList.Length == 0 ||
                        IgnoreNetworkList.Any(string.IsNullOrWhiteSpace) ||
                        IgnoreNetworkList.Distinct().Count() != IgnoreNetworkList.Length)
                    {
                        throw new ActionParameterException("Parameter: IgnoreNetworkList");
                    }
                }


                // A blank ClusterName falls back to the local machine, and Execute hands it to the
                // prerequisite as its ComputerName.
                if (string.IsNullOrWhiteSpace(ClusterName))
                {
                    ClusterName = "localhost";
                }

                if (ModuleList == null)
                {
                    ModuleList = new List<Module>();
                }

                // The module is added only once, even if validation runs more than once.
                if (!ModuleList.Contains(Module.FailoverClustering))
                {
                    ModuleList.Add(Module.FailoverClustering);
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            
            return result;
        }

        public override ClusterFileServerInstallResult Execute()
        {
            var result = new ClusterFileServerInstallResult();

            try
            {
                var prereq = new ClusterFileServerPrerequisite { Name = Name, ComputerName = ClusterName, AddressList = AddressList }.Execute();

                // A Completed prerequisite means nothing is left to do, so the script is skipped
                // and a fresh, empty result is returned as Completed.
                if (prereq.State != Common.Entity.ResultState.Completed)
                {
                    result = base.Execute();

                    // A missing result or missing raw output counts as a failure and is not
                    // reported as Completed.
                    if (result == null || result.RawResult == null)
                    {
                        throw new NullReferenceException();
                    }
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            
            result.State = Common.Entity.ResultState.Completed;

            return result;
        }
    }
}
