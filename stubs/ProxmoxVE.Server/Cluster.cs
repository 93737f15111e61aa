// Stand-in for a Proxmox VE cluster behind its REST API: the in-memory nodes, disks, networks, storages and their
// content, virtual machines, tasks, users and login tickets that the API stand-in (ProxmoxServer.cs) serves.
// The initial state comes from a data file (cluster.json beside this file, or one chosen by the test or the person).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace ProxmoxVE.Server
{
    /// <summary>
    /// The state of the stand-in cluster. Every change one call makes is seen by the next call.
    /// </summary>
    public class Cluster
    {
        private int _taskCount;

        public Dictionary<string, string> Passwords { get; } = new Dictionary<string, string>();
        public TimeSpan TaskDuration { get; set; }
        public List<Node> Nodes { get; } = new List<Node>();
        public Dictionary<string, Session> Tickets { get; } = new Dictionary<string, Session>();
        public Dictionary<string, PveTask> Tasks { get; } = new Dictionary<string, PveTask>();

        /// <summary>
        /// Reads the initial state from a data file.
        /// </summary>
        public static Cluster Load(string path)
        {
            return Parse(File.ReadAllText(path));
        }

        /// <summary>
        /// Reads the initial state from the text of a data file: users, the time a task runs, and the nodes
        /// with their CPU, memory, disks, networks, storages (with the volumes they already hold) and iSCSI targets.
        /// </summary>
        public static Cluster Parse(string json)
        {
            var root = JsonNode.Parse(json).AsObject();
            var cluster = new Cluster { TaskDuration = TimeSpan.FromSeconds((double?)root["taskSeconds"] ?? 1) };

            foreach (var user in root["users"]?.AsArray() ?? new JsonArray())
                cluster.Passwords[(string)user["userid"]] = (string)user["password"];

            foreach (var item in root["nodes"].AsArray())
            {
                var node = new Node
                {
                    Name = (string)item["node"],
                    Status = (string)item["status"] ?? "online",
                    CpuInfo = ToValues(item["cpuinfo"]?.AsObject()),
                    MemoryTotal = (long?)item["memory"]?["total"] ?? 0,
                    MemoryFree = (long?)item["memory"]?["free"] ?? 0
                };

                foreach (var disk in item["disks"]?.AsArray() ?? new JsonArray())
                    node.Disks.Add(ToValues(disk.AsObject()));

                foreach (var target in item["iscsi"]?.AsArray() ?? new JsonArray())
                    node.IscsiTargets.Add(ToValues(target.AsObject()));

                foreach (var network in item["networks"]?.AsArray() ?? new JsonArray())
                {
                    var iface = ToValues(network.AsObject());
                    iface["active"] = 1L;
                    iface["exists"] = 1L;
                    if (iface.ContainsKey("cidr"))
                        Node.SetCidr(iface, (string)iface["cidr"]);
                    node.Networks.Add(iface);
                }

                foreach (var storage in item["storages"]?.AsArray() ?? new JsonArray())
                {
                    var added = new Storage
                    {
                        Name = (string)storage["storage"],
                        Type = (string)storage["type"],
                        Content = (string)storage["content"] ?? "",
                        Shared = (long?)storage["shared"] ?? 0,
                        Total = (long?)storage["total"] ?? 0
                    };
                    foreach (var volume in storage["volumes"]?.AsArray() ?? new JsonArray())
                        added.Volumes.Add(new Volume { VolId = (string)volume["volid"], Content = (string)volume["content"], Size = (long?)volume["size"] ?? 0 });
                    node.Storages.Add(added);
                }

                cluster.Nodes.Add(node);
            }

            return cluster;
        }

        public Node FindNode(string name)
        {
            return Nodes.FirstOrDefault(n => n.Name == name);
        }

        public Vm FindVm(string vmid)
        {
            return Nodes.SelectMany(n => n.Vms).FirstOrDefault(vm => vm.Id.ToString() == vmid);
        }

        /// <summary>
        /// Starts a task of the given type on the node and returns its UPID. The task runs for <see cref="TaskDuration"/>,
        /// then ends "stopped" with exit status "OK", or with the error when its work can't be done.
        /// </summary>
        public string StartTask(Node node, string type, string id, string user, string line, string error = null)
        {
            var now = DateTime.UtcNow;
            int pid = 0x1000 + ++_taskCount;
            long start = new DateTimeOffset(now).ToUnixTimeSeconds();
            string upid = $"UPID:{node.Name}:{pid:X8}:{_taskCount:X8}:{start:X8}:{type}:{id}:{user}:";
            Tasks[upid] = new PveTask { Upid = upid, Node = node.Name, Type = type, Id = id, User = user, Started = now, Ends = now + TaskDuration, Line = line, Error = error };
            return upid;
        }

        /// <summary>
        /// The fields of a JSON object as plain values: text, whole numbers (long), flags as 1/0, nested objects as they are.
        /// </summary>
        public static Dictionary<string, object> ToValues(JsonObject item)
        {
            var values = new Dictionary<string, object>();
            if (item == null)
                return values;

            foreach (var property in item)
                values[property.Key] = ToValue(property.Value);

            return values;
        }

        public static object ToValue(JsonNode value)
        {
            if (value is JsonValue scalar)
            {
                if (scalar.TryGetValue(out long number))
                    return number;
                if (scalar.TryGetValue(out bool flag))
                    return flag ? 1L : 0L;
                if (scalar.TryGetValue(out double real))
                    return real;
                return scalar.ToString();
            }

            return value?.DeepClone();
        }
    }

    public class Session
    {
        public string User { get; set; }
        public string CsrfToken { get; set; }
    }

    public class Node
    {
        public string Name { get; set; }
        public string Status { get; set; }
        public Dictionary<string, object> CpuInfo { get; set; }
        public long MemoryTotal { get; set; }
        public long MemoryFree { get; set; }
        public List<Dictionary<string, object>> Disks { get; } = new List<Dictionary<string, object>>();
        public List<Dictionary<string, object>> IscsiTargets { get; } = new List<Dictionary<string, object>>();
        public List<Dictionary<string, object>> Networks { get; } = new List<Dictionary<string, object>>();
        public List<Storage> Storages { get; } = new List<Storage>();
        public List<Vm> Vms { get; } = new List<Vm>();

        public Dictionary<string, object> FindNetwork(string iface)
        {
            return Networks.FirstOrDefault(n => (string)n["iface"] == iface);
        }

        public Storage FindStorage(string name)
        {
            return Storages.FirstOrDefault(s => s.Name == name);
        }

        /// <summary>
        /// Free memory: the node's free memory less that of its running virtual machines (config "memory" in MiB).
        /// </summary>
        public long FreeMemory()
        {
            long used = Vms.Where(vm => vm.Status == "running").Sum(vm => vm.Memory);
            return Math.Max(0, MemoryFree - used);
        }

        /// <summary>
        /// Sets "cidr", "address" and "netmask" of an interface from "address/prefix".
        /// </summary>
        public static void SetCidr(Dictionary<string, object> iface, string cidr)
        {
            string[] parts = cidr.Split('/');
            int prefix = parts.Length > 1 && int.TryParse(parts[1], out int length) ? length : 32;
            uint mask = prefix == 0 ? 0 : uint.MaxValue << (32 - prefix);

            iface["cidr"] = cidr;
            iface["address"] = parts[0];
            iface["netmask"] = $"{mask >> 24}.{(mask >> 16) & 255}.{(mask >> 8) & 255}.{mask & 255}";
        }
    }

    public class Storage
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Content { get; set; }
        public long Shared { get; set; }
        public long Total { get; set; }

        /// <summary>
        /// The volumes on the storage: volid, content type and size.
        /// </summary>
        public List<Volume> Volumes { get; } = new List<Volume>();

        public long Used => Volumes.Sum(v => v.Size);

        public bool Holds(string content)
        {
            return Content.Split(',').Select(c => c.Trim()).Contains(content);
        }
    }

    public class Volume
    {
        public string VolId { get; set; }
        public string Content { get; set; }
        public long Size { get; set; }
    }

    public class Vm
    {
        public long Id { get; set; }
        public string Status { get; set; } = "stopped";
        public Dictionary<string, object> Config { get; } = new Dictionary<string, object>();

        /// <summary>
        /// The memory the VM needs in bytes (config "memory" in MiB).
        /// </summary>
        public long Memory => Config.TryGetValue("memory", out var memory) && long.TryParse(Convert.ToString(memory), out long mib) ? mib * 1024 * 1024 : 0;
    }

    public class PveTask
    {
        public string Upid { get; set; }
        public string Node { get; set; }
        public string Type { get; set; }
        public string Id { get; set; }
        public string User { get; set; }
        public DateTime Started { get; set; }
        public DateTime Ends { get; set; }
        public string Line { get; set; }

        /// <summary>
        /// Why the task fails (its exit status and "TASK ERROR" line), or null when it ends "OK".
        /// </summary>
        public string Error { get; set; }

        public bool Running => DateTime.UtcNow < Ends;
    }
}
