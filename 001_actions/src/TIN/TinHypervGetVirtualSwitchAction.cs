/*
 * Defines an action with no inputs whose result holds an array of VMSwitch entries, each with an
 * Id and a Name; execution is inherited.
 */
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.TIN
{
    public class VMSwitch
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class TinHypervVirtualSwitchResult : RemotePowerShellActionResult
    {
        public VMSwitch[] Switches { get; set; }
    }

    public class TinHypervGetVirtualSwitchAction : RemotePowerShellAction<TinHypervVirtualSwitchResult>
    {
    }
}
