/*
 * Event data reporting a volume's formatting progress as a percentage.
 */
using System;
using EvveVex.SmartDeployment.Common;

namespace EvveVex.SmartDeployment.Actions
{
	public class FormattingEventArgs : EventArgs
	{
		public Guid VolumeId { get; set; }
		public int PercentCompleted { get; set; }
	}
}
