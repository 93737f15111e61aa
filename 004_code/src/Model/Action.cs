/*
 * An operation node that supplies ActionFactory as its factory when action instances are created.
 */
using System;
using EvveVex.SmartDeployment.Engine.Common;

namespace EvveVex.SmartDeployment.Engine.Model
{
	[Serializable]
	public class Action : Operation, IHasFactory<Action>
	{
		public Factory<Action> GetFactory()
		{
			return new ActionFactory();
		}
	}
}
