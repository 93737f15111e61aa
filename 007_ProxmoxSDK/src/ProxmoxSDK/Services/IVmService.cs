using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProxmoxVE
{
    /// <summary>
    /// Calls on the virtual machines of a node.
    /// </summary>
    public interface IVmService
    {
        Task<ApiResponse> StartVm(string node, object vmid, bool? skiplock = null, int? timeout = null);
        Task<ApiResponse> StopVm(string node, object vmid, bool? skiplock = null, int? timeout = null);
        Task<ApiResponse> GetVmConfig(string node, object vmid, bool? current = null, string snapshot = null);
        Task<ApiResponse> UpdateVmConfig(string node, object vmid, string cdrom = null,
            string cpu = null, string memory = null, string name = null, int? vcpus = null, IDictionary<int, string> scsiN = null,
            string scsihw = null, IDictionary<int, string> ideN = null, IDictionary<int, string> ipconfigN = null, IDictionary<int, string> netN = null);
        Task<ApiResponse> CreateVm(string node, int vmid, string name,
            string agent = null, string machine = null, string arch = null, int? balloon = null, string bios = null, int? cores = null, string cpu = null, int? vcpus = null, int? sockets = null,
            string memory = null, bool? onboot = null, string ostype = null, string tags = null,
            string efidisk0 = null, string scsihw = null, string startup = null, bool? protection = null,
            IDictionary<int, string> ideN = null, IDictionary<int, string> scsiN = null, IDictionary<int, string> sataN = null);
        Task<ApiResponse> ListVms(string node, bool? full = null);
    }
}
