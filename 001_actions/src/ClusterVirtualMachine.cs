/*
 * A virtual machine cluster resource that adds the VM id and its store root path, both kept as
 * given strings.
 */
namespace EvveVex.SmartDeployment.Actions
{
	public class ClusterVirtualMachine : ClusterResource
	{
		public ClusterVirtualMachine( string name, ClusterResourceType type, ClusterResuorceState state,
									 string vmId, string vmStoreRootPath)
			: base( name, type, state )
		{
			this.VmId = vmId;
			this.VmStoreRootPath = vmStoreRootPath;
		}

		public string VmId { get; private set; }

		public string VmStoreRootPath { get; private set; }
	}
}
