namespace EvveVex.SmartDeployment.Actions.Internal.Virtualization
{
    using System.Management;
    
    /// <summary>
    /// Abstract base that adds ElementName to virtualization entities. It inherits the
    /// root\virtualization\v2 namespace, so subclasses supply only their Class name and their own
    /// properties.
    /// </summary>
    public abstract class NamedElement : VirtualizationElement
    {
        /// <summary>
        /// Element name property.
        /// </summary>
        public const string ElementNameTag = "elementname";


        /// <summary>
        /// Initializes a new instance of the <see cref="NamedElement"/> class.
        /// </summary>
        protected NamedElement()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NamedElement"/> class.
        /// </summary>
        /// <param name="entity"> Entity. </param>
        protected NamedElement(ManagementBaseObject entity)
            : base(entity)
        {
        }

        /// <summary>
        /// Gets the element name.
        /// </summary>
        public virtual string ElementName => GetProperty<string>(ElementNameTag);
    }
}
