using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    /// <summary>
    /// Results of assigning storage to hyper-v VM
    /// </summary>
    public class AssignHypervStorageResult : ManagementActionResult
    {

    }
}
