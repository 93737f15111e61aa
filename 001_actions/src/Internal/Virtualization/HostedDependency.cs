namespace EvveVex.SmartDeployment.Actions.Internal.Virtualization
{
    using System.Management;

    /// <summary>
    /// Derives from VirtualizationElement directly, so it has no Antecedent or Dependent accessors.
    /// Its only constructor is parameterless, so it cannot wrap a retrieved object.
    /// </summary>
    public class HostedDependency : VirtualizationElement
    {
        /// <summary>
        /// Class name.
        /// </summary>
        private const string ClassTag = "msvm_hosteddependency";

        
        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class => ClassTag;


        /// <summary>
        /// Initializes a new instance of the <see cref="HostedDependency"/> class.
        /// </summary>
        public HostedDependency()
            : base()
        {
        }
    }
}
