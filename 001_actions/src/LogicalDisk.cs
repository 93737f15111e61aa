/*
 * A volume with a name and serial number. Letter is the first character of DeviceId, so "C:" gives
 * 'C', and an empty DeviceId throws.
 */
namespace EvveVex.SmartDeployment.Actions
{
	public class LogicalDisk : LogicalDevice
	{
		public LogicalDisk( string deviceId, string name, string description, string pnpDeviceId,
						 string volumeName, string volumeSerialNumber )
			: base( deviceId, name, description, pnpDeviceId )
		{
			this.VolumeName = volumeName;
			this.VolumeSerialNumber = volumeSerialNumber;
		}

		public string VolumeName { get; private set; }

		public string VolumeSerialNumber { get; private set; }

		public char Letter
		{
			get
			{
				return this.DeviceId[ 0 ];
			}
		}
	}
}
