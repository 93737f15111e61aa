/*
 * Models a cluster group with its type, state, owner node name and resources. The resources are
 * snapshotted into an array once. Disks, IpAddresses and VirtualMachines each filter that array by
 * runtime type on every access and return a new array each time.
 */
using System.Linq;

namespace EvveVex.SmartDeployment.Actions
{
	public class ClusterGroup : ClusterElement
	{
		public ClusterGroup( string name, System.Collections.Generic.IEnumerable<ClusterResource> resources
										  , ClusterGroupType type, ClusterGroupState state, string ownerNode )
			: base( name )
		{
			this.Type = type;
			this.State = state;
			this.OwnerNode = ownerNode;
			this.Resources = resources.ToArray();
		}

		public ClusterGroupType Type { get; private set; }

		public ClusterGroupState State { get; private set; }

		public string OwnerNode { get; private set; }

		public ClusterResource[] Resources { get; private set; }

		/// <summary>
		/// A resource whose runtime type is plain ClusterResource, or any other subtype, appears in
		/// none of these typed views.
		/// </summary>
		public ClusterDisk[] Disks
		{
			get
			{
				return this.Resources.OfType<ClusterDisk>().ToArray();
			}
		}

		public ClusterIpAddress[] IpAddresses
		{
			get
			{
				return this.Resources.OfType<ClusterIpAddress>().ToArray();
			}
		}

		public ClusterVirtualMachine[] VirtualMachines
		{
			get
			{
				return this.Resources.OfType<ClusterVirtualMachine>().ToArray();
			}
		}
	}
}
