/*
 * Holds a disk's id, GPT GUID, signature and the nodes it is listed with, all set once in the
 * constructor; ToArray snapshots the node sequence, and a null sequence throws.
 */
using System.Linq;

namespace EvveVex.SmartDeployment.Actions
{
	public class ClusterAvailableDisk : ClusterElement, IClusterDisk
	{
		public ClusterAvailableDisk( string name, string id, string gptGuid, long signature
										  , System.Collections.Generic.IEnumerable<ClusterNode> nodes )
			: base( name )
		{
			this.Id = id;
			this.GptGuid = gptGuid;
			this.Signature = signature;
			this.Nodes = nodes.ToArray();
		}

		public string Id { get; private set; }

		public string GptGuid { get; private set; }

		public long Signature { get; private set; }

		public ClusterNode[] Nodes { get; private set; }
	}
}
