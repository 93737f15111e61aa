namespace EvveVex.SmartDeployment.Actions.Internal
{
    using System.Management;

    /// <summary>
    /// Describes a Win32 security descriptor component.
    /// </summary>
    public class SecurityDescriptor : InternalEntity
    {
        /// <summary>
        /// WMI namespace.
        /// </summary>
        private const string __Namespace = @"root\cimv2";
        /// <summary>
        /// Class name.
        /// </summary>
        public const string ClassTag = "win32_securitydescriptor";
        /// <summary>
        /// Control flags property.
        /// </summary>
        public const string ControlFlagsTag = "controlflags";
        /// <summary>
        /// DACL property.
        /// </summary>
        public const string DaclTag = "DACL";

        
        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityDescriptor"/> class.
        /// </summary>
        public SecurityDescriptor()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityDescriptor"/> class.
        /// </summary>
        /// <param name="entity"> Entity. </param>
        public SecurityDescriptor(ManagementBaseObject entity)
            : base(entity)
        {
        }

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
