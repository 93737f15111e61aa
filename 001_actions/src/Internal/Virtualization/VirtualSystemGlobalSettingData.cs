namespace EvveVex.SmartDeployment.Actions.Internal.Virtualization
{
    using System.Management;

    /// <summary>
    /// A named virtualization element whose three accessors are all read-only. The two data-root
    /// tags are public and mixed-case, so callers can name those properties, for example when
    /// passing them to SetProperty.
    /// </summary>
    public class VirtualSystemGlobalSettingData : NamedElement
    {
        /// <summary>
        /// Class name.
        /// </summary>
        private const string ClassTag = "msvm_virtualsystemglobalsettingdata";
        /// <summary>
        /// System name property.
        /// </summary>
        private const string SystemNameTag = "systemname";

        /// <summary>
        /// External data root property.
        /// </summary>
        public const string ExternalDataRootTag = "externalDataRoot";
        /// <summary>
        /// Snapshot data root property.
        /// </summary>
        public const string SnapshotDataRootTag = "snapshotDataRoot";


        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualSystemGlobalSettingData"/> class.
        /// </summary>
        public VirtualSystemGlobalSettingData()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualSystemGlobalSettingData"/> class.
        /// </summary>
        /// <param name="entity"> Entity. </param>
        public VirtualSystemGlobalSettingData(ManagementBaseObject entity)
            : base(entity)
        {
        }

        /// <summary>
        /// Gets the system name.
        /// </summary>
        public string SystemName => GetProperty<string>(SystemNameTag);

        /// <summary>
        /// Gets the external data root.
        /// </summary>
        public string ExternalDataRoot => GetProperty<string>(ExternalDataRootTag);

        /// <summary>
        /// Gets the snapshot data root.
        /// </summary>
        public string SnapshotDataRoot => GetProperty<string>(SnapshotDataRootTag);

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class => ClassTag;
    }
}
