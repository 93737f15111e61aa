namespace EvveVex.SmartDeployment.Actions.Internal.Virtualization
{
    using System.Management;

    /// <summary>
    /// Abstract base for dependency associations in root\virtualization\v2. It exposes Antecedent
    /// and Dependent as raw reference strings, and nothing here parses or resolves them. Subclasses
    /// supply the Class name.
    /// </summary>
    public abstract class VirtualizationDependency : VirtualizationElement
    {
        /// <summary>
        /// Antecedent property.
        /// </summary>
        private const string AntecedentTag = "antecedent";
        /// <summary>
        /// Dependent property.
        /// </summary>
        private const string DependentTag = "dependent";


        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualizationDependency"/> class.
        /// </summary>
        protected VirtualizationDependency()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualizationDependency"/> class.
        /// </summary>
        /// <param name="entity"> Entity. </param>
        protected VirtualizationDependency(ManagementBaseObject entity)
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
    }
}
