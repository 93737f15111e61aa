using System;
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.Installation
{
	public class ExecutiveInstallResult : RemoteActionResult
	{
	#region Public Properties

		public UInt32 ReturnCode { get; set; }

		public Boolean RebootRequired { get; set; }

	#endregion Public Properties
	}
}
