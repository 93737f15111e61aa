/*
 * An operation action whose stored output ends with the tag "Validation"; ActionExecutor runs its
 * delegates once, without retries.
 */
using System;
using EvveVex.SmartDeployment.Engine.Common.Collections;
using EvveVex.SmartDeployment.Engine.Common;
using System.Text;

namespace EvveVex.SmartDeployment.Engine.Model
{
	[Serializable]
	public class ValidationAction : OperationAction
	{
		public override void Store(StringBuilder storage)
		{
			base.Store(storage);
			StorableItem.StoreTag(storage, "Validation");
		}
	}
}
