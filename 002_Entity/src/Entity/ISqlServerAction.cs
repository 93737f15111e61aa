/*
 * Declares SQL Server actions as remote actions returning SQL Server action results.
 */
namespace EvveVex.SmartDeployment.Common.Entity
{
    public interface ISqlServerAction : ISqlServerAction<ISqlServerActionResult>
    {
    }

    public interface ISqlServerAction<out TResultType> : IRemoteAction<TResultType> where TResultType : ISqlServerActionResult
    {
    }
}
