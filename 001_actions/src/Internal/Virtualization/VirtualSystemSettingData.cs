namespace EvveVex.SmartDeployment.Actions.Internal.Virtualization
{
    using System.Management;

    /// <summary>
    /// Describes a virtual system setting data element.
    /// </summary>
    public class VirtualSystemSettingData : NamedElement
    {
        /// <summary>
        /// Class name.
        /// </summary>
        private const string ClassTag = "msvm_virtualsystemsettingdata";
        /// <summary>
        /// Instance identifier property.
        /// </summary>
        private const string InstanceIdTag = "instanceid";
        /// <summary>
        /// Configuration identifier property.
        /// </summary>
        private const string ConfigurationIdTag = "configurationid";
        /// <summary>
        /// Virtual system type property.
        /// </summary>
        private const string VirtualSystemTypeTag = "virtualsystemtype";
        /// <summary>
        /// Virtual system identifier property.
        /// </summary>
        private const string VirtualSystemIdentifierTag = "virtualsystemidentifier";


        /// <summary>
        /// Configuration data root tag.
        /// </summary>
        public const string ConfigurationDataRootTag = "configurationdataroot";
        /// <summary>
        /// Snapshot data root property.
        /// </summary>
        public const string SnapshotDataRootTag = "snapshotdataroot";
        /// <summary>
        /// Swap file data root tag.
        /// </summary>
        public const string SwapFileDataRootTag = "swapfiledataroot";
        /// <summary>
        /// Virtual system sub-type tag.
        /// </summary>
        public const string VirtualSystemSubTypeTag = "virtualsystemsubtype";


        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualSystemSettingData"/> class.
        /// </summary>
        public VirtualSystemSettingData()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualSystemSettingData"/> class.
        /// </summary>
        /// <param name="entity"> Entity. </param>
        public VirtualSystemSettingData(ManagementBaseObject entity)
            : base(entity)
        {
        }

        /// <summary>
        /// Gets the instance identifier.
        /// </summary>
        public string InstanceId => GetProperty<string>(InstanceIdTag);

        /// <summary>
        /// Gets the configuration identifier.
        /// </summary>
        public string ConfigurationId => GetProperty<string>(ConfigurationIdTag);

        /// <summary>
        /// Gets the virtual system identifier.
        /// </summary>
        public string VirtualSystemId => GetProperty<string>(VirtualSystemIdentifierTag);

        /// <summary>
        /// Gets the virtual system type.
        /// </summary>
        public string VirtualSystemType => GetProperty<string>(VirtualSystemTypeTag);

        /// <summary>
        /// Gets the configuration data root.
        /// </summary>
        public string ConfigurationDataRoot => GetProperty<string>(ConfigurationDataRootTag);

        /// <summary>
        /// Gets the snapshot data root.
        /// </summary>
        public string SnapshotDataRoot => GetProperty<string>(SnapshotDataRootTag);

        /// <summary>
        /// Gets the swap file data root.
        /// </summary>
        public string SwapFileDataRoot => GetProperty<string>(SwapFileDataRootTag);

        /// <summary>
        /// Gets the virtual system sub-type.
        /// </summary>
        public string VirtualSystemSubType => GetProperty<string>(VirtualSystemSubTypeTag);

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class => ClassTag;
    }
}
