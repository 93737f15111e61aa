/*
 * DeploymentException subtype with no added state, offering default and message constructors.
 */
namespace EvveVex.SmartDeployment.Common
{
    public class IdNotFoundException : DeploymentException
    {
        public IdNotFoundException()
        {
        }

        public IdNotFoundException(string message)
            : base(message)
        {
        }
    }
}
