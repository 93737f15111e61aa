/*
 * Confirms that a named machine is a node of the cluster reached through ComputerName.
 * ValidateParameters rejects a blank Name. Execute gets the cluster from ClusterContext and
 * compares its node names; any exception is logged and rethrown.
 */
using System;
using System.Linq;
using System.Management;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    public class ClusterNodeResult : RemotePrerequisiteResult
    {
    }

    public class ClusterNodePrerequisite : RemotePrerequisite<ClusterNodeResult>
    {
        public string Name { get; set; }
        public bool UsePacketPrivacy { get; set; }

        public override bool ValidateParameters()
        {
            bool flag = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(this.Name))
                    throw new ActionParameterException("Parameter: Name");
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return flag;
        }

        public override ClusterNodeResult Execute()
        {
            ClusterNodeResult result = base.Execute() ?? new ClusterNodeResult();

            try
            {
                var cluster = ClusterContext.Get(ComputerName, Credential, UsePacketPrivacy);
                // Only the first dot-separated label of Name is compared, so "node1.corp.local" is
                // matched as "node1".
                string computerName = Name.Split('.')[0];

                // A null cluster leaves the result in the state the base produced, so the check
                // does not succeed.
                if (cluster != null)
                {
                    // Node names are compared case-insensitively, so "NODE1" matches a node named
                    // "node1".
                    if(cluster.Nodes.Select(n=>n.Name).Contains(computerName, StringComparer.OrdinalIgnoreCase))
                        result.State = ResultState.Success;
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }
    }
}
