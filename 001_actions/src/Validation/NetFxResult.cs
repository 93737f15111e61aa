/*
 * Holds a numeric release value and a Version for a remote .NET Framework check.
 */
using EvveVex.SmartDeployment.Common.Entity;
using System;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	public class NetFxResult : RemotePrerequisiteResult
	{
		public long Release { get; set; }
		
		public Version Version { get; set; }
	}
}
