/*
 * An action with no behaviour or stored values beyond those of Action.
 */
using System;

namespace EvveVex.SmartDeployment.Engine.Model
{
	[Serializable]
	public class ContainerAction : Action
	{
	}
}
