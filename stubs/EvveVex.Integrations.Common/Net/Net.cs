// Stand-in for EvveVex.Integrations.Common.Net (maker's shared library): MAC address and IPv4 network helpers.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace EvveVex.Integrations.Common.Net
{
    /// <summary>
    /// MAC address text forms.
    /// </summary>
    public static class MacAddress
    {
        /// <summary>
        /// Returns the 12 hex digits of a MAC address in upper case, without separators.
        /// </summary>
        /// <exception cref="FormatException">The text is not a MAC address.</exception>
        public static string ToSimpleString(string macAddress)
        {
            var digits = new string((macAddress ?? string.Empty).Where(c => c != ':' && c != '-' && c != '.' && c != ' ').ToArray()).ToUpperInvariant();
            if (digits.Length != 12 || !digits.All(Uri.IsHexDigit))
                throw new FormatException(string.Format("'{0}' is not a MAC address.", macAddress));
            return digits;
        }

        /// <summary>
        /// Writes 12 hex digits as pairs joined by a separator (by default ':', as WMI writes MAC addresses).
        /// </summary>
        public static string ToFormattedString(string simpleMacAddress, char separator = ':')
        {
            var digits = ToSimpleString(simpleMacAddress);
            return string.Join(separator.ToString(), Enumerable.Range(0, 6).Select(i => digits.Substring(i * 2, 2)));
        }
    }

    /// <summary>
    /// IPv4 network masks and prefix lengths.
    /// </summary>
    public static class IPNetwork
    {
        /// <summary>
        /// Returns the prefix length of an IPv4 network mask (255.255.255.0 is 24).
        /// </summary>
        /// <exception cref="ArgumentException">The address is not a contiguous IPv4 mask.</exception>
        public static int CalculateCidr(IPAddress netmask)
        {
            if (netmask == null || netmask.AddressFamily != AddressFamily.InterNetwork)
                throw new ArgumentException("An IPv4 network mask is expected.", "netmask");

            var bytes = netmask.GetAddressBytes();
            var mask = (uint)bytes[0] << 24 | (uint)bytes[1] << 16 | (uint)bytes[2] << 8 | bytes[3];
            var prefix = 0;
            while (prefix < 32 && (mask & (0x80000000u >> prefix)) != 0)
                prefix++;
            if (prefix < 32 && (mask << prefix) != 0)
                throw new ArgumentException(string.Format("{0} is not a contiguous network mask.", netmask), "netmask");
            return prefix;
        }

        /// <summary>
        /// Returns the IPv4 network mask of a prefix length (24 is 255.255.255.0).
        /// </summary>
        public static IPAddress ToNetmask(int prefixLength)
        {
            if (prefixLength < 0 || prefixLength > 32)
                throw new ArgumentOutOfRangeException("prefixLength");

            var mask = prefixLength == 0 ? 0u : uint.MaxValue << (32 - prefixLength);
            return new IPAddress(new[] { (byte)(mask >> 24), (byte)(mask >> 16), (byte)(mask >> 8), (byte)mask });
        }
    }

    /// <summary>
    /// Extension methods for IP addresses.
    /// </summary>
    public static class IPAddressExtensions
    {
        /// <summary>
        /// Tells whether the address is an IPv4 address.
        /// </summary>
        public static bool IsIpv4(this IPAddress address)
        {
            return address != null && address.AddressFamily == AddressFamily.InterNetwork;
        }
    }
}
