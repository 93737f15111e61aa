/*
 * Creates a Scale-Out File Server role on a cluster by running this action's PowerShell script,
 * but only when a prerequisite check reports that none exists yet. Validation requires Name and
 * defaults ClusterName to "localhost". It also adds the failover clustering PowerShell module to
 * ModuleList so the script can use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Actions.Installation;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class ClusterScaleOutFileServerInstallResult : PowerShellActionResult
    {
        
    }

    public class ClusterScaleOutFileServerInstallAction : PowerShellAction<ClusterScaleOutFileServerInstallResult>
    {
        public string Name { get; set; }
        public string ClusterName { get; set; }


        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(Name))
                    throw new ActionParameterException("Parameter: Name");
                // A blank cluster name falls back to the local machine.
                if (string.IsNullOrWhiteSpace(ClusterName))
                    ClusterName = "localhost";

                if (ModuleList == null)
                    ModuleList = new List<Module>();

                // The module is added only if absent, so calling validation twice does not list it
                // twice.
                if (!ModuleList.Contains(Module.Microsoft_FailoverClusters_PowerShell))
                    ModuleList.Add(Module.Microsoft_FailoverClusters_PowerShell);

            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        public override ClusterScaleOutFileServerInstallResult Execute()
        {
            // The result is created here rather than taken from the base, so when the check passes
            // an empty result is returned.
            var result = new ClusterScaleOutFileServerInstallResult();
            try
            {
                // The prerequisite runs against ClusterName, passed in as its ComputerName.
                // Success means the server already exists, and the script is skipped.
                var precheck = (new ClusterScaleOutFileServerPrerequisite { Name = Name, ComputerName = ClusterName }).Execute();
                if (precheck.State != ResultState.Success)
                {
                    // The script runs only here. A null result, or one with no raw output, counts
                    // as a failure.
                    result = base.Execute();
                    if (result == null || result.RawResult == null)
                        throw new NullReferenceException();
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            result.State = ResultState.Success;
            return result;
        }
    }
}
