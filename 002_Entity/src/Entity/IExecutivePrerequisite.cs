/*
 * Declares executive prerequisites as remote prerequisites returning executive prerequisite
 * results.
 */
namespace EvveVex.SmartDeployment.Common.Entity
{
    public interface IExecutivePrerequisite : IExecutivePrerequisite<IExecutivePrerequisiteResult>
    {
    }

    public interface IExecutivePrerequisite<out TResultType> : IRemotePrerequisite<TResultType> where TResultType : IExecutivePrerequisiteResult
    {
    }
}
