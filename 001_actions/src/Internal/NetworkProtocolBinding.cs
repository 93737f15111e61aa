namespace EvveVex.SmartDeployment.Actions.Internal
{
    using System.Management;

    /// <summary>
    /// An association entry that exposes Antecedent, Dependent and Device as raw reference strings.
    /// Nothing here parses or resolves them.
    /// </summary>
    public class NetworkProtocolBinding : InternalEntity
    {
        /// <summary>
        /// Namespace returns this value, so bindings are queried in root\cimv2.
        /// </summary>
        private const string __Namespace = @"root\cimv2";
        /// <summary>
        /// Class name.
        /// </summary>
        private const string ClassTag = "win32_protocolbinding";
        /// <summary>
        /// Antecedent value.
        /// </summary>
        private const string AntecedentTag = "antecedent";
        /// <summary>
        /// Dependent property.
        /// </summary>
        private const string DependentTag = "dependent";
        /// <summary>
        /// Device property.
        /// </summary>
        private const string DeviceTag = "device";


        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkProtocolBinding"/> class.
        /// </summary>
        public NetworkProtocolBinding()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkProtocolBinding"/> class.
        /// </summary>
        /// <param name="entity"> Entity. </param>
        public NetworkProtocolBinding(ManagementBaseObject entity)
            : base(entity)
        {
        }

        /// <summary>
        /// Gets the antecedent.
        /// </summary>
        public string Antecedent => GetProperty<string>(AntecedentTag);

        /// <summary>
        /// Gets the dependent.
        /// </summary>
        public string Dependent => GetProperty<string>(DependentTag);

        /// <summary>
        /// Gets the device.
        /// </summary>
        public string Device => GetProperty<string>(DeviceTag);
        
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
