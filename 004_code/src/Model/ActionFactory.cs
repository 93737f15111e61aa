/*
 * Chooses the action type from the last name part: "Installation" or "Validation" give those
 * actions, while fewer than two parts or any other last part give a ContainerAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveVex.SmartDeployment.Engine.Common;

namespace EvveVex.SmartDeployment.Engine.Model
{
	public class ActionFactory : Factory<Action>
	{
		public override Action Create(List<string> parts)
		{
			if (parts.Count < 2)
				return new ContainerAction();
			switch (parts.Last())
			{
				case "Installation":
					return new InstallationAction();
				case "Validation":
					return new ValidationAction();
				default:
					return new ContainerAction();
			}
		}
	}
}
