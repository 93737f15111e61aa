/*
 * A cluster resource that carries one IP address as given; ClusterGroup.IpAddresses selects these.
 */
using System.Net;

namespace EvveVex.SmartDeployment.Actions
{
	public class ClusterIpAddress : ClusterResource
	{
		public ClusterIpAddress( string name, ClusterResourceType type, ClusterResuorceState state, IPAddress ipAddress )
			: base( name, type, state )
		{
			this.IpAddress = ipAddress;
		}

		public IPAddress IpAddress { get; private set; }
	}
}
