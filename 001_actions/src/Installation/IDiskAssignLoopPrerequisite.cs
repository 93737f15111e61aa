using EvveVex.SmartDeployment.Common.Entity;

// IDiskAssignLoopInstallAction<T> is built from actions/Installation/DiskAssignLoop.cs, the fuller copy: this
// duplicate declaration is left out of the build.
#if false
namespace EvveVex.SmartDeployment.Actions.Installation
{
    public interface IDiskAssignLoopInstallAction<out T> : IExecutiveAction<T>, IRemoteAction<T>
    where T : IDiskAssignLoopInstallResult
    {
       string DiskId { get; set; }
       string ServerName { get; set; }
    }
}
#endif
namespace EvveVex.SmartDeployment.Actions.Validation
{
    public interface IDiskAssignLoopPrerequisite<out T> : IExecutivePrerequisite<T>, IRemotePrerequisite<T>, IRemoteAction<T>
    where T : IDiskAssignLoopResult
   {
        string DiskId { get; set; }
        string ServerName { get; set; }
   }
}
