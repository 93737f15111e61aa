/*
 * Declares management prerequisites as remote prerequisites; the non-generic form fixes the result
 * to IManagementPrerequisiteResult.
 */
namespace EvveVex.SmartDeployment.Common.Entity
{
    public interface IManagementPrerequisite : IManagementPrerequisite<IManagementPrerequisiteResult>
    {
    }

    public interface IManagementPrerequisite<out TResultType> : IRemotePrerequisite<TResultType> where TResultType : IManagementPrerequisiteResult
    {
    }
}
