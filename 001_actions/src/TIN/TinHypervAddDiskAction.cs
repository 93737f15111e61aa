/*
 * Defines an action that passes a VM name and a disk size to the inherited Execute unchanged.
 */
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.TIN
{
    public class TinHypervAddDiskAction : RemotePowerShellAction<RemotePowerShellActionResult>
    {
        public string VmName { get; set; }
        public ulong Size { get; set; }
    }
}
