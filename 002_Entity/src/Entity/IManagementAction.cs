/*
 * Declares management actions as remote actions returning management action results.
 */
namespace EvveVex.SmartDeployment.Common.Entity
{
    public interface IManagementAction : IManagementAction<IManagementActionResult>
    {
    }

    public interface IManagementAction<out TResultType> : IRemoteAction<TResultType> where TResultType : IManagementActionResult
    {
    }
}
