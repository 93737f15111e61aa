using System.Management;

namespace EvveVex.SmartDeployment.Actions.Internal
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/previous-versions/windows/desktop/windowsfibrechannelhbaapi/msfc-hbaportattributesresults
    /// </summary>
    public class FibrePortAttributes : InternalEntity
    {
        /// <summary>
        /// This class wraps the embedded object read by FibrePort.Attributes.
        /// </summary>
        private const string ClassTag = "msfc_hbaportattributesresults";

        private const string PortNameTag = "portwwn";

        /// <summary>
        /// Creates a new <see cref="FibrePortAttributes"/> instance.
        /// </summary>
        public FibrePortAttributes() { }
        /// <summary>
        /// Creates a new <see cref="FibrePortAttributes"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        public FibrePortAttributes(ManagementBaseObject entity) : base(entity) { }

        public byte[] PortNameData
        {
            // The bytes are returned as stored, with no formatting. A null value gives null.
            get { return GetProperty<byte[]>(PortNameTag); }
        }

        public override string Class
        {
            get { return ClassTag; }
        }
    }
}
