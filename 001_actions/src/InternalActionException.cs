/*
 * A DeploymentException subtype, constructed either empty or with a message.
 */
using EvveVex.SmartDeployment.Common;

namespace EvveVex.SmartDeployment.Actions
{
	public class InternalActionException : DeploymentException
	{
		public InternalActionException()
		{
		}

		public InternalActionException( string message )
			: base( message )
		{
		}
	}
}
