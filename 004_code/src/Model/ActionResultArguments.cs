/*
 * Mutable arguments shared by an action's method calls, holding one request value.
 */
namespace EvveVex.SmartDeployment.Engine.Model
{
	public class ActionResultArguments
	{
		public ActionResultRequest Request;
	}
}
