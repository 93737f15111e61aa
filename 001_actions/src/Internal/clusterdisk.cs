using System.Management;

namespace EvveVex.SmartDeployment.Actions.Internal
{
    /// <summary>
    /// Represents a Failover Cluster <c>MSCluster_Disk</c> object.
    /// </summary>
    /// <remarks>
    /// https://docs.microsoft.com/en-us/previous-versions/windows/desktop/mscs/mscluster-disk
    /// </remarks>
    public class ClusterDisk : ClusterElement
    {
        /// <summary>
        /// Lowercase is enough because WMI matches class and property names without regard to case,
        /// and the cached property map ignores case too.
        /// </summary>
        private const string ClassTag = "mscluster_disk";

        private const string IdTag = "id";
        private const string GptGuidTag = "gptguid";
        private const string SignatureTag = "signature";

        /// <summary>
        /// Creates a new <see cref="ClusterDisk"/> instance.
        /// </summary>
        public ClusterDisk() { }
        /// <summary>
        /// Creates a new <see cref="ClusterDisk"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        public ClusterDisk(ManagementBaseObject entity) : base(entity) { }

        /// <summary>
        /// Gets the Id.
        /// </summary>
        public string Id
        {
            get { return GetProperty<string>(IdTag); }
        }

        /// <summary>
        /// Gets the GPT GUID.
        /// </summary>
        /// <remarks>
        /// Not available for Failover Clusters running on Windows Server 2008 (R1).
        /// </remarks>
        public string GptGuid
        {
            get
            {
                // GetProperty throws KeyNotFoundException for a property the class does not
                // define, so an absent GptGuid must be checked here to yield null.
                if (!Properties.ContainsKey(GptGuidTag))
                    return null;
                return GetProperty<string>(GptGuidTag);
            }
        }

        /// <summary>
        /// Gets the MBR signature.
        /// </summary>
        public long Signature
        {
            // The value is boxed as uint, so it must be unboxed as uint before widening to long. A
            // null signature reads as 0.
            get { return GetProperty<uint>(SignatureTag); }
        }

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class
        {
            get { return ClassTag; }
        }
    }
}
