/*
 * Derives from ReturnValueException, so handlers for that type also catch this one; the message is
 * optional.
 */
using EvveVex.SmartDeployment.Common;

namespace EvveVex.SmartDeployment.Actions
{
	public class StdRegProvReturnValueException : ReturnValueException
	{
		public StdRegProvReturnValueException()
		{
		}

		public StdRegProvReturnValueException( string message )
			: base( message )
		{
		}
	}
}
