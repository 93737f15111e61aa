/*
 * Maps QEMU virtual-machine endpoints onto the shared ProxmoxHttpClient. Each method builds a path
 * under /nodes/{node}/qemu and a dictionary of optional settings. The client drops the settings
 * left null, turns bools into 1/0, and sends them as a JSON body for POST or a query string for
 * GET. Numbered device settings such as ide0 or net1 are flattened into keys by
 * AddParametersWithIndexes before the call. The vmid is interpolated into the path with ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProxmoxVE
{
    public class VmService : IVmService
    {
        private readonly ProxmoxHttpClient _client;

        public VmService(ProxmoxHttpClient client)
        {
            _client = client;
        }

        /// <summary>
        /// With every option null, the client sends the POST with no body. skiplock true adds
        /// "skiplock":1.
        /// </summary>
        public async Task<ApiResponse> StartVm(string node, object vmid, bool? skiplock = null, int? timeout = null)
        {
            var parameters = new Dictionary<string, object>()
            {
                { "skiplock", skiplock },
                { "timeout", timeout },
            };

            return await _client.PostAsync($"/nodes/{node}/qemu/{vmid}/status/start", parameters);
        }

        public async Task<ApiResponse> StopVm(string node, object vmid, bool? skiplock = null, int? timeout = null)
        {
            var parameters = new Dictionary<string, object>()
            {
                { "skiplock", skiplock },
                { "timeout", timeout },
            };

            return await _client.PostAsync($"/nodes/{node}/qemu/{vmid}/status/stop", parameters);
        }

        /// <summary>
        /// Only the options actually given are sent: ShutdownVm(node, 100, forceStop: true) posts
        /// {"forceStop":1}.
        /// </summary>
        public async Task<ApiResponse> ShutdownVm(string node, object vmid, bool? forceStop = null, bool? keepActive = null, bool? skiplock = null, int? timeout = null)
        {
            var parameters = new Dictionary<string, object>()
            {
                { "forceStop", forceStop },
                { "keepActive", keepActive },
                { "skiplock", skiplock },
                { "timeout", timeout }
            };

            return await _client.PostAsync($"/nodes/{node}/qemu/{vmid}/status/shutdown", parameters);
        }

        public async Task<ApiResponse> RebootVm(string node, object vmid, int? timeout = null)
        {
            return await _client.PostAsync($"/nodes/{node}/qemu/{vmid}/status/reboot", new Dictionary<string, object>() { { "timeout", timeout } });
        }

        public async Task<ApiResponse> GetVmStatus(string node, object vmid)
        {
            return await _client.GetAsync($"/nodes/{node}/qemu/{vmid}/status/current");
        }

        /// <summary>
        /// This is a GET, so current and snapshot become query parameters; current true gives
        /// "?current=1".
        /// </summary>
        public async Task<ApiResponse> GetVmConfig(string node, object vmid, bool? current = null, string snapshot = null)
        {
            var parameters = new Dictionary<string, object>()
            {
                { "current", current },
                { "snapshot", snapshot }
            };

            return await _client.GetAsync($"/nodes/{node}/qemu/{vmid}/config", parameters);
        }

        /// <summary>
        /// The fixed settings are placed first. The indexed maps are then added as
        /// prefix-plus-number keys, so scsiN {0:"local-lvm:32"} yields "scsi0":"local-lvm:32". A
        /// later key overwrites an earlier one with the same name.
        /// </summary>
        public async Task<ApiResponse> UpdateVmConfig(string node, object vmid, string cdrom = null, // ISO image - pass 'none' to remove
            string cpu = null, string memory = null, string name = null, int? vcpus = null, IDictionary<int, string> scsiN = null, // Use volume as SCSI hard disk, n is 0..13
            string scsihw = null, IDictionary<int, string> ideN = null, IDictionary<int, string> ipconfigN = null, IDictionary<int, string> netN = null) // default - none to remove
        {
            var parameters = new Dictionary<string, object>()
            {
                { "cdrom", cdrom },
                { "cpu", cpu },
                { "memory", memory },
                { "name", name },
                { "vcpus", vcpus },
                { "scsihw", scsihw }
            };

            // AddParametersWithIndexes is a no-op for a null map, so device settings that are not
            // passed are simply absent from the request.
            ProxmoxHttpClientBase.AddParametersWithIndexes(parameters, "ide", ideN);
            ProxmoxHttpClientBase.AddParametersWithIndexes(parameters, "ipconfig", ipconfigN);
            ProxmoxHttpClientBase.AddParametersWithIndexes(parameters, "net", netN);
            ProxmoxHttpClientBase.AddParametersWithIndexes(parameters, "scsi", scsiN);
            ProxmoxHttpClientBase.AddParametersWithIndexes(parameters, "scsi", scsiN);

            return await _client.PostAsync($"/nodes/{node}/qemu/{vmid}/config", parameters);
        }

        /// <summary>
        /// vmid is an int and always present in the body, even when every optional setting is null.
        /// The request posts to the node's qemu collection rather than to a per-VM path.
        /// </summary>
        public async Task<ApiResponse> CreateVm(string node, int vmid, string name,                     // Create or restore a virtual machine.
            string agent = null, string machine = null, string arch = null, int? balloon = null, string bios = null, int? cores = null, string cpu = null, int? vcpus = null, int? sockets = null,
            string memory = null, bool? onboot = null, string ostype = null, string tags = null, 
            string efidisk0 = null, // Configure a Disk for storing EFI vars. Use the special syntax STORAGE_ID:SIZE_IN_GiB to allocate a new volume.
            string scsihw = null, // default - none to remove
            string startup = null, bool? protection = null, // Sets the protection flag of the VM. This will disable the remove VM and remove disk operations.
            IDictionary<int, string> ideN = null, IDictionary<int, string> scsiN = null, IDictionary<int, string> sataN = null) // Use volume as SATA hard disk, n is 0..5
        {
            var parameters = new Dictionary<string, object>()
            {
                { "vmid", vmid },
                { "name", name },
                { "agent", agent },
                { "machine", machine },
                { "arch", arch },
                { "balloon", balloon },
                { "bios", bios },
                { "cores", cores },
                { "cpu", cpu },
                { "vcpus", vcpus },
                { "sockets", sockets },
                { "memory", memory },
                { "onboot", onboot },
                { "ostype", ostype },
                { "tags", tags },
                { "efidisk0", efidisk0 },
                { "scsihw", scsihw },
                { "startup", startup },
                { "protection", protection }
            };

            // ide, scsi and sata maps expand to keys such as ide2, scsi0 and sata1 alongside the
            // fixed settings.
            ProxmoxHttpClientBase.AddParametersWithIndexes(parameters, "ide", ideN);
            ProxmoxHttpClientBase.AddParametersWithIndexes(parameters, "scsi", scsiN);
            ProxmoxHttpClientBase.AddParametersWithIndexes(parameters, "sata", sataN);

            return await _client.PostAsync($"/nodes/{node}/qemu", parameters);
        }

        /// <summary>
        /// full true is sent as "?full=1"; with null, the query string is omitted.
        /// </summary>
        public async Task<ApiResponse> ListVms(string node, bool? full = null)
        {
            return await _client.GetAsync($"/nodes/{node}/qemu", new Dictionary<string, object>() { { "full", full } });
        }

        /// <summary>
        /// command is serialized as a JSON array in the body, so {"ls","-l"} becomes
        /// "command":["ls","-l"]. A null inputData is dropped.
        /// </summary>
        public async Task<ApiResponse> ExecuteCommand(string node, object vmid, IEnumerable<object> command, string inputData = null)
        {
            var parameters = new Dictionary<string, object>()
            {
                { "command", command },
                { "input-data", inputData },
            };

            return await _client.PostAsync($"/nodes/{node}/qemu/{vmid}/agent/exec", parameters);
        }

        // Reads a file from the guest.
        public async Task<ApiResponse> ReadFile(string node, object vmid, string file)
        {
            // The path is sent in the query string and URL-encoded, so "/etc/hostname" goes out as
            // "%2Fetc%2Fhostname".
            return await _client.GetAsync($"/nodes/{node}/qemu/{vmid}/agent/file-read", new Dictionary<string, object>() { { "file", file } });
        }

        public async Task<ApiResponse> GetVmInfo(string node, object vmid)
        {
            return await _client.GetAsync($"/nodes/{node}/qemu/{vmid}/agent/info");
        }
    }
}
