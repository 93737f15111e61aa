/*
 * An operation action that stores its base values followed by the tag "Installation", the same
 * word ActionFactory maps to this type.
 */
using System;
using EvveVex.SmartDeployment.Engine.Common.Collections;
using System.Text;
using EvveVex.SmartDeployment.Engine.Common;

namespace EvveVex.SmartDeployment.Engine.Model
{
	[Serializable]
	public class InstallationAction : OperationAction
	{
		public override void Store(StringBuilder storage)
		{
			base.Store(storage);
			StorableItem.StoreTag(storage,"Installation");
		}
	}
}
