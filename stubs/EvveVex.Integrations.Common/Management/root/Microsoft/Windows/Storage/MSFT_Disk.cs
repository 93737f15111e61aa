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

        /// <summary>Partition style of the disk (Unknown for a raw disk).</summary>
        public DiskPartitionStyle PartitionStyle
        {
            get { return (DiskPartitionStyle)Get<ushort>("PartitionStyle"); }
        }

        /// <summary>The style a raw disk is initialized with: GPT.</summary>
        public DiskPartitionStyle PreferredPartitionStyle
        {
            get { return DiskPartitionStyle.GPT; }
        }

        /// <summary>GUID of a GPT disk.</summary>
        public string Guid
        {
            get { return Get<string>("Guid"); }
        }

        /// <summary>Signature of an MBR disk.</summary>
        public uint Signature
        {
            get { return Get<uint>("Signature"); }
        }

        /// <summary>Size in bytes of the largest free extent.</summary>
        public ulong LargestFreeExtent
        {
            get { return Get<ulong>("LargestFreeExtent"); }
        }

        /// <summary>True when the disk is read-only.</summary>
        public bool IsReadOnly
        {
            get { return Get<bool>("IsReadOnly"); }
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
            Invoke("Offline");
        }

        /// <summary>
        /// Invokes a method of the disk with the given parameters.
        /// </summary>
        /// <returns>The output parameters.</returns>
        public ManagementBaseObject Invoke(string method, params (string Name, object Value)[] parameters)
        {
            var inParams = parameters.Length == 0 ? null : GetParameters(method);
            foreach (var parameter in parameters)
                inParams[parameter.Name] = parameter.Value;
            return Invoke(method, inParams);
        }
    }
}
