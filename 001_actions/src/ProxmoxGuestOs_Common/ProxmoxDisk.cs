/*
 * Plain property holder describing a single disk, with no logic or validation.
 */
using System;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common
{
	public class ProxmoxDisk
	{
		public string DevPath { get; set; }
		public Boolean GptPartitioned { get; set; }
		public Int64 Size { get; set; }
		public string Health { get; set; }
		public string Id_Link { get; set; }
	}
}
