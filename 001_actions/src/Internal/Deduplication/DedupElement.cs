namespace EvveVex.SmartDeployment.Actions.Internal.Deduplication
{
    using System.Management;

    /// <summary>
    /// Pins every deduplication entity to the deduplication WMI namespace, so subclasses need only
    /// supply their Class name. The constant is public, so other code can use the same namespace
    /// string.
    /// </summary>
    public abstract class DedupElement : InternalEntity
    {
        /// <summary>
        /// WMI namespace.
        /// </summary>
        public const string __Namespace = @"root\microsoft\windows\deduplication";


        /// <summary>
        /// Initializes a new instance of the <see cref="DedupElement"/> class.
        /// </summary>
        protected DedupElement()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DedupElement"/> class.
        /// </summary>
        /// <param name="entity"> Entity. </param>
        protected DedupElement(ManagementBaseObject entity)
            : base(entity)
        {
        }

        /// <summary>
        /// Gets the WMI namespace.
        /// </summary>
        public override string Namespace => __Namespace;
    }
}
