/*
 * A cluster node identified only by its name.
 */
namespace EvveVex.SmartDeployment.Actions
{
	public class ClusterNode : ClusterElement
	{
		public ClusterNode( string name )
			: base( name )
		{
		}
	}
}
