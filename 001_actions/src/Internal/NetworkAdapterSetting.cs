namespace EvveVex.SmartDeployment.Actions.Internal
{
    using System.Management;

    /// <summary>
    /// Describes a network adapter setting component.
    /// </summary>
    public class NetworkAdapterSetting : InternalEntity
    {
        /// <summary>
        /// Namespace returns this value, so instances are addressed in root\cimv2. Element and
        /// Setting are returned as raw strings; nothing in this class resolves them into adapter or
        /// configuration objects.
        /// </summary>
        private const string __Namespace = @"root\cimv2";
        /// <summary>
        /// Class name.
        /// </summary>
        private const string ClassTag = "win32_networkadaptersetting";
        /// <summary>
        /// Element property.
        /// </summary>
        private const string ElementTag = "element";
        /// <summary>
        /// Setting property.
        /// </summary>
        private const string SettingTag = "setting";


        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkAdapterSetting"/> class.
        /// </summary>
        public NetworkAdapterSetting()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkAdapterSetting"/> class.
        /// </summary>
        /// <param name="entity"> Entity. </param>
        public NetworkAdapterSetting(ManagementBaseObject entity)
            : base(entity)
        {
        }

        /// <summary>
        /// Gets the element.
        /// </summary>
        public string Element => GetProperty<string>(ElementTag);

        /// <summary>
        /// Gets the setting.
        /// </summary>
        public string Setting => GetProperty<string>(SettingTag);

        /// <summary>
        /// Gets the WMI namespace.
        /// </summary>
        public override string Namespace => __Namespace;

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class => ClassTag;
    }
}
