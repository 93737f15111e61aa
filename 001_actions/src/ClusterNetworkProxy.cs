/*
 * Loads the failover cluster object model from the Cluster subfolder of the Windows folder when
 * the runtime asks for it. It then lists the names of IPv4 networks reported as unconfigured for a
 * set of nodes. Each constructor call adds another resolver to the current app domain.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using MS.Internal.ServerClusters;

namespace EvveVex.SmartDeployment.Actions
{
	public class ClusterNetworkProxy
	{
		public ClusterNetworkProxy()
		{
			// Register an assembly resolver for the cluster object model.
			string modelPath = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.Windows ),
											 string.Format( @"Cluster\{0}.dll", ClusterNetworkProxy.AssemblyName ) );

			// The handler answers only for the object model's name, compared case-insensitively,
			// and returns null for any other assembly so that other resolvers still get a chance.
			AppDomain.CurrentDomain.AssemblyResolve +=
				( o, args ) =>
				{
					AssemblyName assemblyName = new AssemblyName( args.Name );
					return ( assemblyName.Name.Equals( ClusterNetworkProxy.AssemblyName,
													   StringComparison.OrdinalIgnoreCase )
							 ? Assembly.LoadFile( modelPath )
							 : null );
				};
		}

		public string[] GetNetwork( string[] nodeList )
		{
			StringCollection nodes = new StringCollection();
			nodes.AddRange( nodeList );

			ClientAccessPoint ob = new ClientAccessPoint( nodes );
			// Both option flags are combined, so matching subnets and network resources are added
			// before UnconfiguredNetworks is read.
			ob.ConfigureUnconfiguredNetworks( NetworkConfigurationOptions.AddAllMatchingSubnets
											  | NetworkConfigurationOptions.AddAllNetworkResources );

			// IPv6 entries are dropped, and only the names of the IPv4 networks are returned.
			return
				ob.UnconfiguredNetworks.Where( n => n.AddressType== AddressType.IPv4 )
				  .Select( n => n.Name )
				  .ToArray();
		}

		private const string AssemblyName = "FailoverClusters.ObjectModel";
	}
}
