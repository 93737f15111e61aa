/*
 * DeploymentException subtype with only default and message constructors, catchable apart from its
 * sibling exceptions.
 */
namespace EvveVex.SmartDeployment.Common
{
    public class ActionResultNotFoundException : DeploymentException
    {
        public ActionResultNotFoundException()
        {
        }

        public ActionResultNotFoundException(string message)
            : base(message)
        {
        }
    }
}
