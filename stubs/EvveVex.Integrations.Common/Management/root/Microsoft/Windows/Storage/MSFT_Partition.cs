// Stand-in for the typed WMI classes MSFT_Partition and MSFT_Volume (root.Microsoft.Windows.Storage) of
// EvveVex.Integrations.Common (maker's shared library).
using System;
using System.Management;

namespace EvveVex.Integrations.Common.Management.root.Microsoft.Windows.Storage
{
    /// <summary>
    /// Kinds of partition, as read from a partition's GPT or MBR type.
    /// </summary>
    public enum PartitionType
    {
        /// <summary>Another type.</summary>
        Unknown,

        /// <summary>Basic data partition.</summary>
        Basic,

        /// <summary>EFI system partition.</summary>
        System,

        /// <summary>Microsoft reserved partition.</summary>
        Reserved,

        /// <summary>Recovery partition.</summary>
        Recovery
    }

    /// <summary>
    /// The GPT partition types under their GPT names.
    /// </summary>
    public static class MSFT_PartitionType
    {
        /// <summary>EFI system partition.</summary>
        public const PartitionType EfiSystem = PartitionType.System;
    }

    /// <summary>
    /// A partition of a disk (WMI class MSFT_Partition).
    /// </summary>
    public class MSFT_Partition : WmiObject
    {
        /// <summary>Wraps an MSFT_Partition object.</summary>
        public MSFT_Partition(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Number of the disk.</summary>
        public uint DiskNumber
        {
            get { return Get<uint>("DiskNumber"); }
        }

        /// <summary>Number of the partition on the disk.</summary>
        public uint PartitionNumber
        {
            get { return Get<uint>("PartitionNumber"); }
        }

        /// <summary>Size in bytes.</summary>
        public ulong Size
        {
            get { return Get<ulong>("Size"); }
        }

        /// <summary>Kind of partition.</summary>
        public PartitionType Type
        {
            get
            {
                var gptType = Get<string>("GptType");
                if (!string.IsNullOrEmpty(gptType))
                {
                    switch (gptType.Trim('{', '}').ToLowerInvariant())
                    {
                        case "ebd0a0a2-b9e5-4433-87c0-68b6b72699c7": return PartitionType.Basic;
                        case "c12a7328-f81f-11d2-ba4b-00a0c93ec93b": return PartitionType.System;
                        case "e3c9e316-0b5c-4db8-817d-f92df00215ae": return PartitionType.Reserved;
                        case "de94bba4-06d1-4d40-a16a-bfd50179d6ac": return PartitionType.Recovery;
                        default: return PartitionType.Unknown;
                    }
                }
                switch (Get<ushort>("MbrType"))
                {
                    case 6: // FAT16
                    case 7: // IFS (NTFS)
                    case 12: // FAT32 (LBA)
                        return PartitionType.Basic;
                    case 0xEF:
                        return PartitionType.System;
                    default:
                        return PartitionType.Unknown;
                }
            }
        }
    }

    /// <summary>
    /// A volume (WMI class MSFT_Volume).
    /// </summary>
    public class MSFT_Volume : WmiObject
    {
        /// <summary>Wraps an MSFT_Volume object.</summary>
        public MSFT_Volume(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Volume path (\\?\Volume{GUID}\).</summary>
        public string VolumePath
        {
            get { return Get<string>("Path"); }
        }

        /// <summary>Drive letter, if any.</summary>
        public char? DriveLetter
        {
            get
            {
                var letter = Get<char?>("DriveLetter");
                return letter == '\0' ? null : letter;
            }
        }

        /// <summary>Label of the file system.</summary>
        public string FileSystemLabel
        {
            get { return Get<string>("FileSystemLabel"); }
        }

        /// <summary>File system (NTFS, ReFS …).</summary>
        public string FileSystem
        {
            get { return Get<string>("FileSystem"); }
        }

        /// <summary>
        /// Formats the volume (quick format).
        /// </summary>
        public void Format(string fileSystem, string label)
        {
            var inParams = GetParameters("Format");
            inParams["FileSystem"] = fileSystem;
            inParams["FileSystemLabel"] = label;
            inParams["Full"] = false;
            inParams["Force"] = true;
            Invoke("Format", inParams);
        }
    }

    /// <summary>
    /// A storage subsystem of the host (WMI class MSFT_StorageSubSystem).
    /// </summary>
    public class MSFT_StorageSubSystem : WmiObject
    {
        /// <summary>Wraps an MSFT_StorageSubSystem object.</summary>
        public MSFT_StorageSubSystem(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>
        /// Rescans the subsystem for new or removed disks.
        /// </summary>
        public void Rescan()
        {
            Invoke("Rescan", null);
        }
    }
}
