/*
 * Result of a remote process install, carrying its unsigned return code.
 */
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.Installation {
	public class ProcessInstallResult : RemoteActionResult {
		public uint ReturnCode { get; set; }
	}
}
