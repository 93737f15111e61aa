/*
 * Declares executive actions as remote actions returning executive action results.
 */
namespace EvveVex.SmartDeployment.Common.Entity
{
    public interface IExecutiveAction : IExecutiveAction<IExecutiveActionResult>
    {
    }

    public interface IExecutiveAction<out TResultType> : IRemoteAction<TResultType> where TResultType : IExecutiveActionResult
    {
    }
}
