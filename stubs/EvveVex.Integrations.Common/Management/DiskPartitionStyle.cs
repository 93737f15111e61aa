// Stand-in for EvveVex.Integrations.Common.Management.DiskPartitionStyle (maker's shared library).
namespace EvveVex.Integrations.Common.Management
{
    /// <summary>
    /// Partition style of a disk (MSFT_Disk.PartitionStyle).
    /// </summary>
    public enum DiskPartitionStyle : ushort
    {
        /// <summary>Not initialized.</summary>
        Unknown = 0,

        /// <summary>Not initialized (raw); setting it clears the disk.</summary>
        RAW = Unknown,

        /// <summary>Master boot record.</summary>
        MBR = 1,

        /// <summary>GUID partition table.</summary>
        GPT = 2
    }
}
