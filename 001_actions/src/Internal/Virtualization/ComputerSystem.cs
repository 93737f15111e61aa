namespace EvveVex.SmartDeployment.Actions.Internal.Virtualization
{
    using System.Management;

    /// <summary>
    /// Describes a virtual system management service system.
    /// </summary>
    public class ComputerSystem : NamedElement
    {
        /// <summary>
        /// Class name.
        /// </summary>
        private const string ClassTag = "msvm_computersystem";
        /// <summary>
        /// Name property.
        /// </summary>
        private const string NameTag = "name";

        
        /// <summary>
        /// Initializes a new instance of the <see cref="ComputerSystem"/> class.
        /// </summary>
        public ComputerSystem()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComputerSystem"/> class.
        /// </summary>
        /// <param name="entity"> Entity. </param>
        public ComputerSystem(ManagementBaseObject entity)
            : base(entity)
        {
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name => GetProperty<string>(NameTag);

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class => ClassTag;
    }
}
