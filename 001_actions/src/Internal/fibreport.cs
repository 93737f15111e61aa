using System.Management;

namespace EvveVex.SmartDeployment.Actions.Internal
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/previous-versions/windows/desktop/windowsfibrechannelhbaapi/msfc-fibreporthbaattributes
    /// </summary>
    public class FibrePort : InternalEntity
    {
        /// <summary>
        /// This class uses the root\wmi default namespace.
        /// </summary>
        private const string ClassTag = "msfc_fibreporthbaattributes";

        private const string AttributesTag = "attributes";

        /// <summary>
        /// Creates a new <see cref="FibrePort"/> instance.
        /// </summary>
        public FibrePort() { }
        /// <summary>
        /// Creates a new <see cref="FibrePort"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        public FibrePort(ManagementBaseObject entity) : base(entity) { }

        /// <summary>
        /// Each read wraps the embedded attributes anew. A null attributes value makes the
        /// InternalEntity constructor throw NullReferenceException.
        /// </summary>
        public FibrePortAttributes Attributes
        {
            get { return new FibrePortAttributes(GetProperty<ManagementBaseObject>(AttributesTag)); }
        }

        public override string Class
        {
            get { return ClassTag; }
        }
    }
}
