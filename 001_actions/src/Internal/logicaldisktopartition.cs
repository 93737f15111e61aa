using System.Management;

namespace EvveVex.SmartDeployment.Actions.Internal
{
    /// <summary>
    /// Represents a local <c>Win32_LogicalDiskToPartition</c> object.
    /// </summary>
    /// <remarks>
    /// https://docs.microsoft.com/en-us/previous-versions/windows/desktop/wmisdk/win32-logicaldisktopartition
    /// </remarks>
    public class LogicalDiskToPartition : InternalEntity
    {
        /// <summary>
        /// This is an association, not a device, so it derives from InternalEntity and repeats the
        /// root\cimv2 namespace itself.
        /// </summary>
        private const string __Namespace = @"root\cimv2";
        private const string ClassTag = "win32_logicaldisktopartition";

        private const string AntecedentTag = "antecedent";
        private const string DependentTag = "dependent";

        /// <summary>
        /// Creates a new <see cref="LogicalDiskToPartition"/> instance.
        /// </summary>
        public LogicalDiskToPartition() { }
        /// <summary>
        /// Creates a new <see cref="LogicalDiskToPartition"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        public LogicalDiskToPartition(ManagementBaseObject entity) : base(entity) { }

        /// <summary>
        /// Gets the antecedent element.
        /// </summary>
        public string Antecedent
        {
            // Both are WMI object path strings. Antecedent points to the partition and Dependent
            // to the logical disk on it.
            get { return GetProperty<string>(AntecedentTag); }
        }

        /// <summary>
        /// Gets the dependent element.
        /// </summary>
        public string Dependent
        {
            get { return GetProperty<string>(DependentTag); }
        }
        /// <summary>
        /// Gets the WMI namespace.
        /// </summary>
        public override string Namespace
        {
            get { return __Namespace; }
        }

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class
        {
            get { return ClassTag; }
        }
    }
}
