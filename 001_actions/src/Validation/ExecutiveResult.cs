/*
 * Holds the installed version, build, install path, service state and status, and shell presence
 * found by the Executive check.
 */
using System;
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	public class ExecutiveResult : RemotePrerequisiteResult
	{
		public Version ActualVersion { get; set; }
		
		public Version ActualBuildNumber { get; set; }
		
		public string InstallPath { get; set; }
		
		public DcsxState DcsxState { get; set; }
		
		public DcsxStatus DcsxStatus { get; set; }
		
		public bool IsShellInstalled { get; set; }
	}
}
