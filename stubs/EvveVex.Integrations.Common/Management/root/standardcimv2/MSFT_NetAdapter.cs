// Stand-in for the typed WMI class root.standardcimv2.MSFT_NetAdapter of EvveVex.Integrations.Common (maker's shared library).
using System.Management;

namespace EvveVex.Integrations.Common.Management.root.standardcimv2
{
    /// <summary>
    /// A network adapter of a host (WMI class MSFT_NetAdapter).
    /// </summary>
    public class MSFT_NetAdapter : WmiObject
    {
        /// <summary>Wraps an MSFT_NetAdapter object.</summary>
        public MSFT_NetAdapter(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Adapter name (the connection name).</summary>
        public string Name
        {
            get { return Get<string>("Name"); }
        }

        /// <summary>Device id ({GUID}).</summary>
        public string DeviceId
        {
            get { return Get<string>("DeviceID"); }
        }

        /// <summary>Interface index.</summary>
        public uint InterfaceIndex
        {
            get { return Get<uint>("InterfaceIndex"); }
        }

        /// <summary>MAC address.</summary>
        public string PermanentAddress
        {
            get { return Get<string>("PermanentAddress"); }
        }
    }
}
