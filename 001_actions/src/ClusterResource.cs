/*
 * ClusterResource pairs a named resource with its type and state and serves as the base for disks,
 * IP addresses and virtual machines. ClusterResourceType is only a name, and its constants give
 * the text names for the IP address, network name, physical disk and the two virtual machine
 * resource kinds.
 */
namespace EvveVex.SmartDeployment.Actions
{
	public class ClusterResource : ClusterElement
	{
		public ClusterResource( string name, ClusterResourceType type, ClusterResuorceState state )
			: base( name )
		{
			this.Type = type;
			this.State = state;
		}

		public ClusterResourceType Type { get; private set; }

		public ClusterResuorceState State { get; private set; }
	}

	public class ClusterResourceType : ClusterElement
	{
		public const string IpAddressTypeName = "IP Address";

		public const string NetworkNameTypeName = "Network Name";

		public const string PhysicalDiskTypeName = "Physical Disk";

		public const string VirtualMachineTypeName = "Virtual Machine";

		public const string VirtualMachineConfigurationTypeName = "Virtual Machine Configuration";

		public ClusterResourceType( string name ) : base( name ) { }
	}
}
