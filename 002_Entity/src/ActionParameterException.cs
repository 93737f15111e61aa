/*
 * DeploymentException subtype adding no state, so callers can catch this case on its own.
 */
namespace EvveVex.SmartDeployment.Common
{
    public class ActionParameterException : DeploymentException
    {
        public ActionParameterException()
        {
        }

        public ActionParameterException(string message)
            : base(message)
        {
        }
    }
}
