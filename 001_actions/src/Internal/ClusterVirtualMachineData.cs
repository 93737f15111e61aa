namespace EvveVex.SmartDeployment.Actions.Internal
{
    using System.Management;

    /// <summary>
    /// Describes a cluster property for a virtual machine.
    /// </summary>
    public class ClusterVirtualMachineData : InternalEntity
    {
        /// <summary>
        /// Virtual machine identifier.
        /// </summary>
        private const string VmIdTag = "vmid";


        /// <summary>
        /// Initializes a new instance of the <see cref="ClusterVirtualMachineData"/> class.
        /// </summary>
        /// <param name="entity"> Underlying WMI entity. </param>
        public ClusterVirtualMachineData(ManagementBaseObject entity) : base(entity)
        {
        }

        /// <summary>
        /// Gets the virtual machine identifier.
        /// </summary>
        public string VmId => GetProperty<string>(VmIdTag);

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class => @"MSCluster_Property_Resource_Virtual_Machine";
    }
}
