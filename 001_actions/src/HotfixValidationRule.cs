/*
 * One rule: a file path, its KB name, and revision numbers keyed by file version.
 */
using System;
using System.Collections.Generic;

namespace EvveVex.SmartDeployment.Actions
{
	public class HotfixValidationRule
	{
		public string FileName { get; set; }
		public string KbName { get; set; }
		public Dictionary<Version, int[]> Revisions { get; set; }
	}
}
