using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Actions.Validation;
using System;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Logging;
namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// Adds a node to a failover cluster. The PowerShell base step runs only when the prerequisite
    /// check does not already succeed.
    /// </summary>
    public class ClusterNodeInstallAction : PowerShellAction<ClusterNodeInstallResult>
    {
        /// <summary>
        /// Gets or sets the name of the cluster to which the node is to be added.
        /// </summary>
        public string ClusterName { get; set; }

        /// <summary>
        /// Gets or sets the name of the cluster node that is to added into the cluster.
        /// </summary>
        public string Name { get; set; }

        #region ActionBase Members

        public override bool ValidateParameters()
        {
            bool basicCheck = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(Name))
                {
                    throw new ActionParameterException("Parameter: Name");
                }

                // A blank ClusterName falls back to "localhost". That value is then used as the
                // prerequisite's ComputerName.
                if (string.IsNullOrWhiteSpace(ClusterName))
                {
                    ClusterName = "localhost";
                }

                if (ModuleList == null)
                {
                    ModuleList = new System.Collections.Generic.List<Module>();
                }

                // The Contains check keeps repeated validation from adding Failovercluster to the
                // module list more than once.
                if (!ModuleList.Contains(Module.Failovercluster))
                {
                    ModuleList.Add(Module.Failovercluster);
                }
               
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
               
            return basicCheck;
        }

        public override ClusterNodeInstallResult Execute()
        {
            ClusterNodeInstallResult result = new ClusterNodeInstallResult();

            try
            {
                ClusterNodePrerequisite cluster_node = new ClusterNodePrerequisite
                {
                    ComputerName = this.ClusterName,
                    Name = this.Name,
                    UsePacketPrivacy = true
                };

                // A Succeeded prerequisite skips the base step, and the freshly created result is
                // returned.
                if (cluster_node.Execute().State != ResultState.Succeeded)
                {
                    result = base.Execute();
                }

            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            // This runs whenever no exception was thrown, whether or not the base step ran.
            result.State = ResultState.Succeeded;

            return result;
        }

        #endregion ActionBase Members
    }
}
