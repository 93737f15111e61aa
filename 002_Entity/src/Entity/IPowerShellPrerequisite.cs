namespace EvveVex.SmartDeployment.Common.Entity
{
    public interface IPowerShellPrerequisite : IPowerShellPrerequisite<IPowerShellPrerequisiteResult>
    {
    }

    public interface IPowerShellPrerequisite<out TResultType> : IPowerShellAction<TResultType>, IPrerequisite<TResultType> where TResultType : IPowerShellPrerequisiteResult
    {
    }
}
