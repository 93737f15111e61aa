// Stand-in for the typed WMI class root.Microsoft.Windows.Storage.MSFT_Disk of EvveVex.Integrations.Common (maker's shared library).
using System.Management;

namespace EvveVex.Integrations.Common.Management.root.Microsoft.Windows.Storage
{
    /// <summary>
    /// A disk of a host (WMI class MSFT_Disk).
    /// </summary>
    public class MSFT_Disk : WmiObject
    {
        /// <summary>Wraps an MSFT_Disk object.</summary>
        public MSFT_Disk(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Disk number on the host.</summary>
        public uint DiskIndex
        {
            get { return Get<uint>("Number"); }
        }

        /// <summary>Unique id of the disk.</summary>
        public string UniqueId
        {
            get { return Get<string>("UniqueId"); }
        }

        /// <summary>Friendly name.</summary>
        public string FriendlyName
        {
            get { return Get<string>("FriendlyName"); }
        }

        /// <summary>Size in bytes.</summary>
        public ulong Size
        {
            get { return Get<ulong>("Size"); }
        }

        /// <summary>True when the disk is offline.</summary>
        public bool IsOffline
        {
            get { return Get<bool>("IsOffline"); }
        }

        /// <summary>True when the disk is online.</summary>
        public bool IsOnline
        {
            get { return !IsOffline; }
        }

        /// <summary>
        /// Takes the disk offline.
        /// </summary>
        public void Offline()
        {
            Invoke("Offline", null);
        }
    }
}
