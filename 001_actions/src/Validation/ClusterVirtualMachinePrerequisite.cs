/*
 * Finds a virtual machine by its VmId among all groups on the cluster at ComputerName. On a match
 * it reports Success and the VM's cluster name. ValidateParameters must first accept a non-blank
 * VirtualMachineId. Execute searches every group's machines, and errors are logged and rethrown.
 */
using System;
using System.Linq;

using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;



namespace EvveVex.SmartDeployment.Actions.Validation
{
    public class ClusterVirtualMachineResult : RemotePrerequisiteResult
    {
        #region Properties

        /// <summary>
        /// Set only when a match is found; it holds the matched VM's Name, not its VmId, and stays
        /// null otherwise.
        /// </summary>
        public string ClusterVirtualMachineId { get; set; }

        #endregion
    }

    public class ClusterVirtualMachinePrerequisite : RemotePrerequisite<ClusterVirtualMachineResult>
    {
        #region Properties

        public string VirtualMachineId { get; set; }

        #endregion

        #region Overrides of Action

        public override bool ValidateParameters()
        {
            bool result = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(VirtualMachineId))
                {
                    throw new ActionParameterException("Parameter: VirtualMachineId");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);

                throw;
            }

            return result;
        }

        public override ClusterVirtualMachineResult Execute()
        {
            ClusterVirtualMachineResult result = base.Execute() ?? new ClusterVirtualMachineResult();

            try
            {
                var cluster =
                    ClusterContext.Get(ComputerName, Credential);

                if (cluster != null)
                {
                    // Every group's machine list is flattened into one sequence, so a VmId is
                    // found whichever group holds it. The first case-insensitive match wins.
                    var vm =
                        cluster.VirtualMachines.SelectMany(g => g.VirtualMachines).
                            FirstOrDefault(v => v.VmId.Equals(VirtualMachineId, StringComparison.OrdinalIgnoreCase));

                    if (vm != null)
                    {
                        result.State = ResultState.Success;
                        // The caller gets the cluster-side name of the machine, which can differ
                        // from the VirtualMachineId it passed in.
                        result.ClusterVirtualMachineId = vm.Name;
                    }
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);

                throw;
            }

            return result;
        }

        #endregion
    }
}
