/*
 * Base for the cluster model types, holding a name fixed at construction.
 */
namespace EvveVex.SmartDeployment.Actions
{
	public abstract class ClusterElement
	{
		protected ClusterElement( string name )
		{
			this.Name = name;
		}

		public string Name { get; private set; }
	}
}
