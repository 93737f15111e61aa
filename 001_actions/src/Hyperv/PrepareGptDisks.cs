using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.Hyperv
{
    /// <summary>
    /// Host results for preparing GPT disks.
    /// </summary>
    public class PrepareGptDisksResult : ManagementActionResult
    {
    }

}
