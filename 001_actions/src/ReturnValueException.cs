/*
 * A DeploymentException subtype that also serves as the base of StdRegProvReturnValueException,
 * with an optional message.
 */
using EvveVex.SmartDeployment.Common;

namespace EvveVex.SmartDeployment.Actions
{
	public class ReturnValueException : DeploymentException
	{
		public ReturnValueException()
		{
		}

		public ReturnValueException( string message )
			: base( message )
		{
		}
	}
}
