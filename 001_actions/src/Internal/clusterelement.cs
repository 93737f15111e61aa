namespace EvveVex.SmartDeployment.Actions.Internal
{
    /// <summary>
    /// Represents an MSCluster element.
    /// </summary>
    public abstract class ClusterElement : InternalEntity
    {
        /// <summary>
        /// Default namespace.
        /// </summary>
        public const string __Namespace = @"root\mscluster";

        /// <summary>
        /// Name is shared by every MSCluster element. It is virtual so a subclass can read it from
        /// another property.
        /// </summary>
        private const string NameTag = "name";

        #region - Constructors -

        /// <summary>
        /// Creates a new <see cref="ClusterElement"/> instance.
        /// </summary>
        protected ClusterElement() { }
        /// <summary>
        /// Creates a new <see cref="ClusterElement"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        protected ClusterElement(System.Management.ManagementBaseObject entity) : base(entity) { }

        #endregion

        #region - Public Properties -

        /// <summary>
        /// Gets the name of the cluster object.
        /// </summary>
        public virtual string Name
        {
            get { return GetProperty<string>(NameTag); }
        }

        /// <summary>
        /// Gets the WMI namespace.
        /// </summary>
        public override string Namespace
        {
            // All cluster elements live in root\mscluster rather than the root\wmi default of
            // InternalEntity.
            get { return __Namespace; }
        }

        #endregion
    }
}
