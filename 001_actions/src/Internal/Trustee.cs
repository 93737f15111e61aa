namespace EvveVex.SmartDeployment.Actions.Internal
{
    using System.Management;

    /// <summary>
    /// Describes a Win32 trustee component.
    /// </summary>
    public class Trustee : InternalEntity
    {
        /// <summary>
        /// WMI namespace.
        /// </summary>
        private const string __Namespace = @"root\cimv2";
        /// <summary>
        /// Class name.
        /// </summary>
        public const string ClassTag = "win32_trustee";
        /// <summary>
        /// Name property.
        /// </summary>
        public const string NameTag = "name";

        
        /// <summary>
        /// Initializes a new instance of the <see cref="Trustee"/> class.
        /// </summary>
        public Trustee()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Trustee"/> class.
        /// </summary>
        /// <param name="entity"> Entity. </param>
        public Trustee(ManagementBaseObject entity)
            : base(entity)
        {
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name => GetProperty<string>(NameTag);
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
