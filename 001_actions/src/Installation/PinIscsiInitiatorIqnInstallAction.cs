/*
 * Reads the iSCSI initiator node name from a remote computer through ManagementProxy and writes
 * the same value back with SetiSCSINodeName. The name is also returned in the result. Any failure
 * is logged and rethrown.
 */
using System;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class PinIscsiInitiatorIqnActionResult : ManagementActionResult
    {
        /// <summary>
        /// Return name of the initiator.
        /// </summary>
        public string ISCSINodeName { get; set; }
    }

    public class PinIscsiInitiatorIqnInstallAction : ManagementAction<PinIscsiInitiatorIqnActionResult>
    {
        /// <summary>
        /// Execute the pin iSCSI Initiator Iqn Action.
        /// </summary>
        /// <returns>Result of the action execution.</returns>
        public override PinIscsiInitiatorIqnActionResult Execute()
        {
            PinIscsiInitiatorIqnActionResult result = base.Execute() ?? new PinIscsiInitiatorIqnActionResult();
            try
            {
                var service = ManagementProxy.Connect(ComputerName, Credential);
                var node = service.iSCSINodeName;
                // The name just read is passed back unchanged, so the set call keeps the current
                // value rather than choosing a new one.
                service.SetiSCSINodeName(node);
                result.ISCSINodeName = node;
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
