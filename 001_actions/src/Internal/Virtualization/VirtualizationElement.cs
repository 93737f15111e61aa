namespace EvveVex.SmartDeployment.Actions.Internal.Virtualization
{
    using System.Management;

    /// <summary>
    /// Fixes the namespace at root\virtualization\v2 for every virtualization entity, so subclasses
    /// override only Class. The constant is public, so queries elsewhere can use the same string.
    /// </summary>
    public abstract class VirtualizationElement : InternalEntity
    {
        /// <summary>
        /// WMI namespace.
        /// </summary>
        public const string __Namespace = @"root\virtualization\v2";


        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualizationElement"/> class.
        /// </summary>
        protected VirtualizationElement()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualizationElement"/> class.
        /// </summary>
        /// <param name="entity"> Entity. </param>
        protected VirtualizationElement(ManagementBaseObject entity)
            : base(entity)
        {
        }

        /// <summary>
        /// Gets the WMI namespace.
        /// </summary>
        public override string Namespace => __Namespace;
    }
}
