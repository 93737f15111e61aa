/*
 * Combines the PowerShell and remote prerequisite contracts in one interface, with a result type
 * that must satisfy both through IRemotePowerShellPrerequisiteResult.
 */
namespace EvveVex.SmartDeployment.Common.Entity
{
    public interface IRemotePowerShellPrerequisite : IRemotePowerShellPrerequisite<IRemotePowerShellPrerequisiteResult>
    {
    }

    public interface IRemotePowerShellPrerequisite<out TResultType> : IPowerShellPrerequisite<TResultType>, IRemotePrerequisite<TResultType> where TResultType : IRemotePowerShellPrerequisiteResult
    {
    }
}
