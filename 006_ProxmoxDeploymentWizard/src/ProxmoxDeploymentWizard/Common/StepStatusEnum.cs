/*
 * The status of a step: Pending (default value 0), Running, Passed or Failed.
 */
namespace ProxmoxDeploymentWizard.Common
{
    public enum StepStatus : int
    {
        Pending,
        Running,
        Passed,
        Failed
    }
}
