/*
 * Declares SQL Server prerequisites as remote prerequisites returning SQL Server prerequisite
 * results.
 */
namespace EvveVex.SmartDeployment.Common.Entity
{
    public interface ISqlServerPrerequisite : ISqlServerPrerequisite<ISqlServerPrerequisiteResult>
    {
    }

    public interface ISqlServerPrerequisite<out TResultType> : IRemotePrerequisite<TResultType> where TResultType : ISqlServerPrerequisiteResult
    {
    }
}
