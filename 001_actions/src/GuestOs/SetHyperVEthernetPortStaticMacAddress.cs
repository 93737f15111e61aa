/*
 * Declares an empty result type for setting a static MAC address, deriving from
 * ManagementActionResult and adding no members.
 */
namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    using Common;
    using Common.Management;
    using EvveVex.Integrations.Common.Management;
    using EvveVex.Integrations.Common.Management.root.virtualization.v2;
    using EvveVex.SmartDeployment.Common.Entity;
    using EvveVex.SmartDeployment.Common.Logging;
    using System.Management;

    public class SetHyperVEthernetPortStaticMacAddressResult : ManagementActionResult
    {
    }
}
