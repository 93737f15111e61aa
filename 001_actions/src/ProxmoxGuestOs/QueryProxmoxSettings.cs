/*
 * Gathers the deployment-relevant settings of the Proxmox node named by ComputerName through the
 * shared cluster client. It runs four blocking queries in order: network interfaces, storages,
 * disks and virtual machines. Each response is split into the result's lists. Any non-success
 * response throws at once, so a caller never receives a partly filled result. Every failure is
 * logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProxmoxVE;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs {

    public class QueryProxmoxSettingsResult : ManagementActionResult {

        public IEnumerable<ProxmoxNetworkDevice> Adapters { get; set; }

        public IEnumerable<ProxmoxNetworkDevice> Bridges { get; set; }

        public IEnumerable<ProxmoxStorage> VmDiskStorages { get; set; }

        public IEnumerable<ProxmoxStorage> IsoDiskStorages { get; set; }

        public IEnumerable<ProxmoxDisk> AvailableDisks { get; set; }

        public IEnumerable<ProxmoxVirtualMachine> VirtualMachines { get; set; }

    }

    public class QueryProxmoxSettings : ManagementAction<QueryProxmoxSettingsResult> {

        /// <summary>
        /// Storage types outside this set are ignored when storages are listed. The comparison
        /// ignores case, so "NFS" and "nfs" both match.
        /// </summary>
        private static readonly HashSet<String> StandardStorageTypes = new HashSet<String>(StringComparer.OrdinalIgnoreCase) {
            "dir", "nfs", "cifs", "glusterfs", "cephfs", "btrfs", "zfs", "lvm", "lvmthin",
            "zfspool", "iscsi", "rbd", "drbd", "esxi", "pbs"
        };

        public static Boolean IsStandardStorage(String storageType) {
            // A null type is looked up as an empty string, which is not in the set, so it yields
            // false rather than throwing.
            return StandardStorageTypes.Contains(storageType ?? "");
        }

        public override QueryProxmoxSettingsResult Execute() {
            QueryProxmoxSettingsResult result = base.Execute() ?? new QueryProxmoxSettingsResult();

            try {
                ProxmoxClient proxmoxClient = ProxmoxClusterClient.GetClient();
                // ComputerName is used as the Proxmox node name in every query of this method.
                Task<ProxmoxVE.ApiResponse> networkResponseTask = proxmoxClient.Network.ListNetworks(ComputerName);
                networkResponseTask.Wait();
                ApiResponse networkResponse = networkResponseTask.Result;
                if (networkResponse.IsSuccess) {
                    List<ProxmoxNetworkDevice> adapters = new List<ProxmoxNetworkDevice>();
                    List<ProxmoxNetworkDevice> bridges = new List<ProxmoxNetworkDevice>();
                    foreach (DynamicDictionary node in networkResponse.ResponseContent.data) {
                        // Missing text fields become empty strings rather than null. Only Name
                        // stays as returned.
                        var device = new ProxmoxNetworkDevice {
                            Name = node.GetString("iface"),
                            Active = node.GetBoolean("active"),
                            Exists = node.GetBoolean("exists"),
                            BridgePorts = node.GetString("bridge_ports") ?? String.Empty,
                            Address = node.GetString("address") ?? String.Empty,
                            Netmask = node.GetString("netmask") ?? String.Empty,
                            Gateway = node.GetString("gateway") ?? String.Empty,
                            VlanAware = node.GetBoolean("bridge_vlan_aware"),
                        };
                        String type = node.GetString("type");
                        // The type comparison is exact and case-sensitive. Interfaces of any other
                        // type are put in neither list.
                        if (type.Equals("eth")) {
                            adapters.Add(device);
                        } else if (type.Equals("bridge")) {
                            bridges.Add(device);
                        }
                    }

                    result.Adapters = adapters;
                    result.Bridges = bridges;
                }
                else
                    throw new Exception("Proxmox list networks returned: " + networkResponse.ReasonPhrase);

                Task<ProxmoxVE.ApiResponse> storageResponseTask = proxmoxClient.Storage.ListStorages(ComputerName);
                storageResponseTask.Wait();
                ApiResponse storageResponse = storageResponseTask.Result;
                if (storageResponse.IsSuccess) {

                    List<ProxmoxStorage> vmDiskStorages = new List<ProxmoxStorage>();
                    List<ProxmoxStorage> isoDiskStorages = new List<ProxmoxStorage>();
                    foreach (DynamicDictionary node in storageResponse.ResponseContent.data) {
                        if (IsStandardStorage(node.GetString("type"))) {
                            // TryParse yields 0 when a size field is missing or not numeric, so
                            // absent figures read as zero bytes.
                            Int64 availableBytes = 0;
                            Int64 usedBytes = 0;
                            Int64 totalBytes = 0;
                            Int64.TryParse(node.GetString("avail"), out availableBytes);
                            Int64.TryParse(node.GetString("used"), out usedBytes);
                            Int64.TryParse(node.GetString("total"), out totalBytes);

                            var storage = new ProxmoxStorage {
                                Name = node.GetString("storage"),
                                Active = node.GetBoolean("active"),
                                Enabled = node.GetBoolean("enabled"),
                                Shared = node.GetBoolean("shared"),
                                Content = node.GetString("content"),
                                Available = availableBytes,
                                Used = usedBytes,
                                Total = totalBytes
                            };
                            // The content field is a comma list. For example "images, iso" becomes
                            // ["images", "iso"], and that storage lands in both lists below.
                            // Matching is exact after trimming.
                            List<String> contentTypeList =
                                (node.GetString("content") ?? String.Empty).Split
                                    (new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                    .Select(s => s.Trim())
                                    .ToList();
                            if (contentTypeList.Contains("images"))
                                vmDiskStorages.Add(storage);

                            if (contentTypeList.Contains("iso"))
                                isoDiskStorages.Add(storage);

                        }
                    }

                    result.VmDiskStorages = vmDiskStorages;
                    result.IsoDiskStorages = isoDiskStorages;
                }
                else
                    throw new Exception("Proxmox list storages returned: " + storageResponse.ReasonPhrase);

                Task<ApiResponse> diskResponseTask = proxmoxClient.Nodes.ListDisks(ComputerName);
                diskResponseTask.Wait();
                ApiResponse diskResponse = diskResponseTask.Result;
                if (diskResponse.IsSuccess) {

                    List<ProxmoxDisk> disks = new List<ProxmoxDisk>();
                    foreach (DynamicDictionary node in diskResponse.ResponseContent.data) {
                        // A disk reporting a "used" property is already taken by something, so
                        // only disks without it are offered.
                        if (!node.HasProperty("used")) {
                            Int64 size = 0;
                            Int64.TryParse(node.GetString("size"), out size);
                            ProxmoxDisk disk = new ProxmoxDisk {
                                DevPath = node.GetString("devpath"),
                                GptPartitioned = node.GetBoolean("gpt"),
                                Size = size,
                                Health = node.GetString("health") ?? String.Empty,
                                Id_Link = node.GetString("by_id_link") ?? String.Empty
                            };
                            // Health is upper-cased and searched for a substring. "passed" and
                            // "OK" qualify, and an empty or missing health value excludes the
                            // disk.
                            if (disk.Health.ToUpper().Contains("OK") ||
                                disk.Health.ToUpper().Contains("PASSED"))
                                disks.Add(disk);
                        }
                    }
                    result.AvailableDisks = disks;
                }
                else
                    throw new Exception("Proxmox list disks returned: " + diskResponse.ReasonPhrase);

                Task<ApiResponse> vmListTask = proxmoxClient.Vms.ListVms(ComputerName);
                vmListTask.Wait();
                ApiResponse vmListResponse = vmListTask.Result;
                if (vmListResponse.IsSuccess) {
                    List<ProxmoxVirtualMachine> vmList = new List<ProxmoxVirtualMachine>();
                    foreach (DynamicDictionary node in vmListResponse.ResponseContent.data) {
                        Int64 vmId = 0;
                        // A missing or non-numeric vmid is reported as 0.
                        Int64.TryParse(node.GetString("vmid"), out vmId);
                        vmList.Add(new ProxmoxVirtualMachine {
                            VmId = vmId,
                            Name = node.GetString("name"),
                        });
                    }
                    result.VirtualMachines = vmList;
                } else
                    throw new Exception("Proxmox list virtual machines returned: " + vmListResponse.ReasonPhrase);

                result.State = ResultState.Success;
            } catch (Exception exc) {
                DeploymentLog.Write(exc);
                throw;
            }

            result.State = ResultState.Success;
            return result;
        }
    }

}
