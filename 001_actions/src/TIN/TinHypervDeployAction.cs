/*
 * Defines an action that passes source and destination paths, a VM name, guest credentials, a
 * switch name and memory in megabytes to the inherited Execute.
 */
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.TIN
{
    public class TinHypervDeployAction : RemotePowerShellAction<RemotePowerShellActionResult>
    {
        public string SrcPath { get; set; }
        public string DestPath { get; set; }
        public string VmName { get; set; }
        public string GuestUser { get; set; }
        public string GuestPassword { get; set; }
        public string SwitchName { get; set; }
        public long MemoryMb { get; set; }
    }
}
