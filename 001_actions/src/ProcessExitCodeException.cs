/*
 * A DeploymentException subtype, constructed either empty or with a message text.
 */
using EvveVex.SmartDeployment.Common;

namespace EvveVex.SmartDeployment.Actions
{
	public class ProcessExitCodeException : DeploymentException
	{
		public ProcessExitCodeException()
		{
		}

		public ProcessExitCodeException( string message )
			: base( message )
		{
		}
	}
}
