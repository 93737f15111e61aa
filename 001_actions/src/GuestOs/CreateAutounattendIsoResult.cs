using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    /// <summary>
    /// Results of creating ISO
    /// </summary>
    public class CreateAutounattendIsoResult : ActionResult
    {
    }
}
