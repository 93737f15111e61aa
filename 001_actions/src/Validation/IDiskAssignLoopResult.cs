using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    /// <summary>
    /// Result of a disk assignment check on the storage server.
    /// </summary>
    public interface IDiskAssignLoopResult : IExecutivePrerequisiteResult, IRemotePrerequisiteResult
    {
    }
}
