/*
 * Makes a virtual machine highly available on a cluster and reports its clustered id. Validation
 * requires VirtualMachineId and VirtualMachineName, defaults ClusterName to "localhost", and adds
 * the failover clustering module to ModuleList. Execute first runs a prerequisite check. If the
 * check succeeds, the VM is already clustered and its id is returned. Otherwise the PowerShell
 * script runs and the same check runs again to confirm the result and read the new id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using Action = EvveVex.SmartDeployment.Common.Entity.Action;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class ClusterVirtualMachineInstallResult : PowerShellActionResult
    {
        /// <summary>
        /// Set from the prerequisite check's result, either the existing one or the one read after
        /// the script runs.
        /// </summary>
        public string ClusterVirtualMachineId { get; set; }
    }

    public class ClusterVirtualMachineInstallAction: PowerShellAction<ClusterVirtualMachineInstallResult>
    {
        public string ClusterName { get; set; }
        public string VirtualMachineId { get; set; }
        public string VirtualMachineName { get; set; }

        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(VirtualMachineId))
                    throw new ActionParameterException("Parameter: VirtualMachineId");
                if (string.IsNullOrWhiteSpace(VirtualMachineName))
                    throw new ActionParameterException("Parameter: VirtualMachineName");
                // A blank cluster name means the local machine.
                if (string.IsNullOrWhiteSpace(ClusterName))
                    ClusterName = "localhost";

                if (ModuleList == null)
                    ModuleList = new List<Module>();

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

        public override ClusterVirtualMachineInstallResult Execute()
        {
            var result = new ClusterVirtualMachineInstallResult();
            try
            {
                // The same check object is used before and after the script, so both runs query
                // the same VM and cluster.
                var check = new ClusterVirtualMachinePrerequisite {VirtualMachineId = VirtualMachineId, ComputerName = ClusterName};
                var existing = check.Execute();
                // A check that does not succeed means the VM is not yet clustered, so the script
                // must run.
                if (existing.State != ResultState.Success)
                {
                    result = base.Execute();
                    // A null result or missing raw output is treated as a failed script run.
                    if (result == null || result.RawResult == null)
                        throw new NullReferenceException();

                    // The check is repeated after the script. If it still fails, the script did
                    // not produce a clustered VM and an InternalActionException naming the check
                    // type is thrown.
                    var vm = check.Execute();
                    if (vm.State != ResultState.Success)
                        throw new InternalActionException(string.Format(Resources.InternalActionException, check.GetType().Name));

                    result.State = ResultState.Success;
                    result.ClusterVirtualMachineId = vm.ClusterVirtualMachineId;
                }
                else
                    result.ClusterVirtualMachineId = existing.ClusterVirtualMachineId;
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            // Reached in both branches, so the already-clustered path is also marked successful.
            result.State = ResultState.Success;
            return result;
        }
    }
}
