using System;
using System.Linq;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// Contains the result of the 'Move Available Storage' action.
    /// </summary>
    public class MoveAvailableStorageResult : RemotePrerequisiteResult
    {
    }

    /// <summary>
    /// Implements a 'Move Available Storage' action.
    /// Usually this action is to call methods as a proxy from a computer that can access a remote computer
    /// to a computer that can't access the remote computer.
    /// </summary>
    public class MoveAvailableStorageInstallAction : RemotePrerequisite<MoveAvailableStorageResult>
    {
        /// <summary>
        /// Gets or sets cluster to query. 
        /// </summary>
        public string NodeName { get; set; }

        /// <summary>
        /// Specifies whether the install action parameters are valid.
        /// </summary>
        /// <returns >True if the action parameters are valid, false otherwise.</returns>
        public override bool ValidateParameters()
        {
            bool result = base.ValidateParameters();

            try
            {
                // Check if node invalid
                if (string.IsNullOrWhiteSpace(NodeName))
                {
                    throw new ActionParameterException("Parameter: NodeName");
                }
            }
            catch (ActionParameterException ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        ///  Executes the 'Move Available Storage' action.
        /// </summary>
        /// <returns >Result of the action execution.</returns>
        public override MoveAvailableStorageResult Execute()
        {
            MoveAvailableStorageResult result = base.Execute() ?? new MoveAvailableStorageResult();

            try
            {
                var cluster = ClusterContext.Get(ComputerName, Credential);
                if (cluster == null)
                {
                    throw new NullReferenceException();
                }

                // find node by name
                var node = cluster.Nodes.First(n => n.Name.Equals(NodeName));

                // MSFCS' MoveAvailableStorage.ps1 based implementation
                // https://gallery.technet.microsoft.com/scriptcenter/Moves-available-storage-to-d4f2d2dd#content
                ClusterContext.MoveToNewNode(ComputerName, Credential, cluster.Storage, node);

                result.State = ResultState.Success;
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
