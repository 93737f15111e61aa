namespace EvveVex.SmartDeployment.Actions.Internal
{
    using System.Management;

    /// <summary>
    /// Describes a cluster property for virtual machine configuration.
    /// </summary>
    public class ClusterVirtualMachineConfigurationData : InternalEntity
    {
        /// <summary>
        /// Virtual machine identifier.
        /// </summary>
        private const string VmIdTag = "vmid";
        /// <summary>
        /// Virtual machine storage root path.
        /// </summary>
        private const string VmStoreRootPathTag = "vmstorerootpath";


        /// <summary>
        /// Initializes a new instance of the <see cref="ClusterVirtualMachineConfigurationData"/> class.
        /// </summary>
        /// <param name="entity"> Underlying WMI entity. </param>
        public ClusterVirtualMachineConfigurationData(ManagementBaseObject entity) : base(entity)
        {
        }

        /// <summary>
        /// Gets the virtual machine identifier.
        /// </summary>
        public string VmId => GetProperty<string>(VmIdTag);

        /// <summary>
        /// Gets the virtual machine storage root path.
        /// </summary>
        public string VmStoreRootPath => GetProperty<string>(VmStoreRootPathTag);

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class => @"MSCluster_Property_Resource_Virtual_Machine_Configuration";
    }
}
