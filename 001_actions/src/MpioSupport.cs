/*
 * Static constants: a device ID made by padding the first string to 8 characters and the second to
 * 16, 24 in all, and a read-only map from registry key path to value name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EvveVex.SmartDeployment.Actions
{
    public static class MpioSupport
    {
        public static string DeviceId { get { return $"{"EvveVex".PadRight(8)}{"Virtual Disk".PadRight(16)}"; } }
        public static IReadOnlyDictionary<string, string> PointList
        {
            get
            {
                // A new dictionary is built on every read of the property.
                return new ReadOnlyDictionary<string, string>(
                    new Dictionary<string, string>
                    {
                        {@"SYSTEM\CurrentControlSet\control\mpdev", "MpioSupportedDeviceList"},
                        {@"SYSTEM\CurrentControlSet\services\msdsm\Parameters", "DsmSupportedDeviceList"},
                    });
            }
        }
    }
}
