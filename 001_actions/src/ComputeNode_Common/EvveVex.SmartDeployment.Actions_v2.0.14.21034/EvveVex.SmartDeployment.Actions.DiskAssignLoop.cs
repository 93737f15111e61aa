using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public interface IDiskAssignLoopInstallAction<out T> : IExecutiveAction<T>, IRemoteAction<T>
    where T : IDiskAssignLoopInstallResult
    {
       string DiskId { get; set; }
       string ServerName { get; set; }
    }
}
namespace EvveVex.SmartDeployment.Actions.Validation
{
    public interface IDiskAssignLoopPrerequisite<out T> : IExecutivePrerequisite<T>, IRemotePrerequisite<T>, IRemoteAction<T>
    where T : IDiskAssignLoopResult
   {
        string DiskId { get; set; }
        string ServerName { get; set; }
   }
}
