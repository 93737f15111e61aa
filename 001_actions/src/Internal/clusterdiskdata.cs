using System.Globalization;
using System.Management;

namespace EvveVex.SmartDeployment.Actions.Internal
{
    /* https://docs.microsoft.com/en-us/previous-versions/windows/desktop/cmiprov/mscluster-property-resource-physical-disk */

    /// <summary>
    /// Represents a Failover Cluster <c>MSCluster_Property_Resource_Physical_Disk</c> object.
    /// </summary>
    public class ClusterDiskData : InternalEntity
    {
        /// <summary>
        /// There is no parameterless constructor, so this type cannot be used with Create or
        /// GetInstanceList. It is only built from an already resolved object.
        /// </summary>
        private const string DiskIdTypeTag = "diskidtype";
        private const string DiskIdGuidTag = "diskidguid";
        private const string DiskSignatureTag = "disksignature";

        /// <summary>
        /// Creates a new <see cref="ClusterDiskData"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        public ClusterDiskData(ManagementBaseObject entity) : base(entity) { }

        /// <summary>
        /// Gets the disk Id.
        /// </summary>
        /// <remarks>
        /// For GPT disks this is the GUID.
        /// </remarks>
        public string Id
        {
            get
            {
                // Any type other than Gpt falls back to the signature as an invariant decimal
                // string. For example, signature 305419896 gives "305419896" on every culture.
                if (DiskIdType != DiskIdType.Gpt)
                    return DiskSignature.ToString(CultureInfo.InvariantCulture);
                return DiskIdGuid;
            }
        }

        /// <summary>
        /// Gets the type of disk identification.
        /// </summary>
        public DiskIdType DiskIdType
        {
            // The raw uint is narrowed to int before the enum cast. Unboxing straight to the enum
            // would throw unless its underlying type were uint.
            get { return (DiskIdType)(int)GetProperty<uint>(DiskIdTypeTag); }
        }

        /// <summary>
        /// Gets the partition GUID value.
        /// </summary>
        public string DiskIdGuid
        {
            get { return GetProperty<string>(DiskIdGuidTag); }
        }

        /// <summary>
        /// Gets the disk signature.
        /// </summary>
        /// <remarks>
        /// For GPT disks, the Signature on the <see cref="ClusterDisk"/> object is set to 0.
        /// </remarks>
        public long DiskSignature
        {
            get { return GetProperty<uint>(DiskSignatureTag); }
        }

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class
        {
            get { return "MSCluster_Property_Resource_Physical_Disk"; }
        }
    }
}
