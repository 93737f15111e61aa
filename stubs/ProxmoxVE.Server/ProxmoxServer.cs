// Stand-in for the Proxmox VE REST API (https://<address>:8006/api2/json) that the Proxmox client (007_ProxmoxSDK)
// and the Proxmox actions talk to. It listens with HTTPS on 127.0.0.1:8006 (the port is a literal in the code), with a
// certificate signed by the placeholder test CA in certs/. It serves the calls the code makes: ticket login
// (CSRFPreventionToken header and PVEAuthCookie cookie on every later call), nodes and node status, disks, storages
// and their content (upload, delete), networks (list, create, update, reload), VMs (create, list, config, start, stop),
// tasks (status, log) and iSCSI scan, on the in-memory state of Cluster.cs. Errors carry their text in the reason phrase;
// a task whose work can't be done ends with its error as exit status and a "TASK ERROR: ..." line in its log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;

namespace ProxmoxVE.Server
{
    /// <summary>
    /// The API stand-in: <see cref="Start"/> runs it in-process (tests) or from <see cref="Program"/> (by hand).
    /// </summary>
    public static class ProxmoxServer
    {
        public const int Port = 8006;
        private const string Api = "/api2/json";
        private const string BadParameter = "Parameter verification failed.";

        /// <summary>
        /// Starts the API on https://127.0.0.1:8006 over the given cluster and returns the running app (StopAsync ends it).
        /// </summary>
        public static WebApplication Start(Cluster cluster)
        {
            string certs = Path.Combine(AppContext.BaseDirectory, "certs");
            var certificate = X509Certificate2.CreateFromPemFile(Path.Combine(certs, "server.pem"), Path.Combine(certs, "server-key.pem"));

            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                kestrel.Limits.MaxRequestBodySize = null;
                // HTTP/1.1 keeps the reason phrases that carry the error text.
                kestrel.Listen(IPAddress.Loopback, Port, listen => { listen.Protocols = HttpProtocols.Http1; listen.UseHttps(certificate); });
            });

            var app = builder.Build();
            app.Use(async (context, next) =>
            {
                if (await Authorized(context, cluster))
                    await next();
            });
            Map(app, cluster);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        #region Authentication

        // Every call but the login carries the PVEAuthCookie ticket; every call that writes carries its CSRFPreventionToken too.
        private static async Task<bool> Authorized(HttpContext context, Cluster cluster)
        {
            var request = context.Request;
            if (HttpMethods.IsPost(request.Method) && request.Path == Api + "/access/ticket")
                return true;

            Session session;
            lock (cluster)
                cluster.Tickets.TryGetValue(request.Cookies["PVEAuthCookie"] ?? "", out session);

            if (session == null)
            {
                await Write(context, Answer.Fail(401, "No ticket"));
                return false;
            }

            if (!HttpMethods.IsGet(request.Method) && request.Headers["CSRFPreventionToken"] != session.CsrfToken)
            {
                await Write(context, Answer.Fail(401, "Permission denied - invalid csrf token"));
                return false;
            }

            context.Items["user"] = session.User;
            return true;
        }

        private static Answer Login(Call call)
        {
            string user = call.Param("username") ?? "";
            string userid = user.Contains('@') ? user : $"{user}@{call.Param("realm") ?? "pam"}";

            if (!call.Cluster.Passwords.TryGetValue(userid, out string password) || password != call.Param("password"))
                return Answer.Fail(401, "authentication failure");

            string stamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString("X8");
            var session = new Session { User = userid, CsrfToken = $"{stamp}:{Guid.NewGuid():N}" };
            string ticket = $"PVE:{userid}:{stamp}::{Guid.NewGuid():N}";
            call.Cluster.Tickets[ticket] = session;

            return Answer.Ok(new Dictionary<string, object>
            {
                { "username", userid }, { "ticket", ticket }, { "CSRFPreventionToken", session.CsrfToken }, { "cap", new Dictionary<string, object>() }
            });
        }

        #endregion

        #region Routes

        private static void Map(WebApplication app, Cluster cluster)
        {
            void On(string method, string pattern, Func<Call, Answer> handler)
            {
                app.MapMethods(Api + pattern, new[] { method }, async context =>
                {
                    var parameters = await ReadParameters(context.Request);
                    Answer answer;
                    lock (cluster)
                    {
                        var call = new Call(context, parameters, cluster);
                        answer = call.NodeName != null && call.Node == null
                            ? Answer.Fail(500, $"no such node '{call.NodeName}'")
                            : handler(call);
                    }
                    await Write(context, answer);
                });
            }

            On("POST", "/access/ticket", Login);

            On("GET", "/nodes", call => Answer.Ok(call.Cluster.Nodes.Select(n => new Dictionary<string, object>
            {
                { "node", n.Name }, { "status", n.Status }, { "type", "node" },
                { "maxcpu", n.CpuInfo.GetValueOrDefault("cpus") }, { "maxmem", n.MemoryTotal }, { "mem", n.MemoryTotal - n.FreeMemory() }
            }).ToList()));

            On("GET", "/nodes/{node}/status", call => Answer.Ok(new Dictionary<string, object>
            {
                { "cpuinfo", call.Node.CpuInfo },
                { "memory", new Dictionary<string, object> { { "total", call.Node.MemoryTotal }, { "free", call.Node.FreeMemory() }, { "used", call.Node.MemoryTotal - call.Node.FreeMemory() } } }
            }));

            On("GET", "/nodes/{node}/disks/list", call => Answer.Ok(call.Node.Disks));

            On("GET", "/nodes/{node}/scan/iscsi", call =>
            {
                string portal = call.Param("portal");
                if (string.IsNullOrEmpty(portal))
                    return Answer.Fail(400, BadParameter);

                string host = portal.Split(':')[0];
                return Answer.Ok(call.Node.IscsiTargets.Where(t => Convert.ToString(t.GetValueOrDefault("portal"))?.Split(':')[0] == host).ToList());
            });

            MapStorage(app, cluster, On);
            MapNetwork(On);
            MapVms(On);

            On("GET", "/nodes/{node}/tasks/{upid}/status", call =>
            {
                if (!call.Cluster.Tasks.TryGetValue(call.Route("upid"), out PveTask task))
                    return Answer.Fail(400, BadParameter);

                var status = new Dictionary<string, object>
                {
                    { "upid", task.Upid }, { "node", task.Node }, { "type", task.Type }, { "id", task.Id }, { "user", task.User },
                    { "starttime", new DateTimeOffset(task.Started).ToUnixTimeSeconds() }, { "status", task.Running ? "running" : "stopped" }
                };
                if (!task.Running)
                    status["exitstatus"] = task.Error ?? "OK";
                return Answer.Ok(status);
            });

            On("GET", "/nodes/{node}/tasks/{upid}/log", call =>
            {
                var lines = new List<string>();
                if (call.Cluster.Tasks.TryGetValue(call.Route("upid"), out PveTask task))
                {
                    lines.AddRange(task.Line.Split('\n'));
                    if (!task.Running)
                        lines.Add(task.Error == null ? "TASK OK" : "TASK ERROR: " + task.Error);
                }
                else
                {
                    lines.Add("unable to open file - No such file or directory");
                }
                return Answer.Ok(lines.Select((t, i) => new Dictionary<string, object> { { "n", i + 1 }, { "t", t } }).ToList());
            });
        }

        private static void MapStorage(WebApplication app, Cluster cluster, Action<string, string, Func<Call, Answer>> On)
        {
            On("GET", "/nodes/{node}/storage", call =>
            {
                string content = call.Param("content");
                return Answer.Ok(call.Node.Storages.Where(s => content == null || s.Holds(content)).Select(s => new Dictionary<string, object>
                {
                    { "storage", s.Name }, { "type", s.Type }, { "content", s.Content }, { "active", 1 }, { "enabled", 1 },
                    { "shared", s.Shared }, { "total", s.Total }, { "used", s.Used }, { "avail", s.Total - s.Used }
                }).ToList());
            });

            On("GET", "/nodes/{node}/storage/{storage}/content", call =>
            {
                var storage = call.Node.FindStorage(call.Route("storage"));
                if (storage == null)
                    return Answer.Fail(500, $"storage '{call.Route("storage")}' does not exist");

                return Answer.Ok(storage.Volumes.Select(v => new Dictionary<string, object>
                {
                    { "volid", v.VolId }, { "content", v.Content }, { "size", v.Size }, { "format", Path.GetExtension(v.VolId).TrimStart('.') }
                }).ToList());
            });

            On("DELETE", "/nodes/{node}/storage/{storage}/content/{**volume}", call =>
            {
                var storage = call.Node.FindStorage(call.Route("storage"));
                string volid = Uri.UnescapeDataString(call.Route("volume"));
                var volume = storage?.Volumes.FirstOrDefault(v => v.VolId == volid);
                if (volume == null)
                    return Answer.Fail(500, $"volume '{volid}' does not exist");

                storage.Volumes.Remove(volume);
                return Answer.Ok(call.Cluster.StartTask(call.Node, "imgdel", storage.Name, call.User, $"removed volume '{volid}'"));
            });

            // Multipart upload: text parts (content), then the file part "filename"; the file's bytes are counted, not kept.
            app.MapPost(Api + "/nodes/{node}/storage/{storage}/upload", async context =>
            {
                string content = null, fileName = null;
                long size = 0;
                if (MediaTypeHeaderValue.TryParse(context.Request.ContentType, out var type) && type.Boundary.HasValue)
                {
                    var reader = new MultipartReader(HeaderUtilities.RemoveQuotes(type.Boundary).Value, context.Request.Body);
                    var buffer = new byte[1024 * 1024];
                    MultipartSection section;
                    while ((section = await reader.ReadNextSectionAsync()) != null)
                    {
                        var disposition = ContentDispositionHeaderValue.Parse(section.ContentDisposition);
                        if (disposition.FileName.HasValue)
                        {
                            fileName = Path.GetFileName(HeaderUtilities.RemoveQuotes(disposition.FileName).Value);
                            int read;
                            while ((read = await section.Body.ReadAsync(buffer)) > 0)
                                size += read;
                        }
                        else if (HeaderUtilities.RemoveQuotes(disposition.Name).Value == "content")
                        {
                            content = (await new StreamReader(section.Body).ReadToEndAsync()).Trim();
                        }
                    }
                }

                Answer answer;
                lock (cluster)
                {
                    var call = new Call(context, new Dictionary<string, object>(), cluster);
                    var storage = call.Node?.FindStorage(call.Route("storage"));
                    if (storage == null)
                        answer = Answer.Fail(500, $"storage '{call.Route("storage")}' does not exist");
                    else if (content == null || fileName == null)
                        answer = Answer.Fail(400, BadParameter);
                    else if (!storage.Holds(content))
                        answer = Answer.Fail(500, $"storage '{storage.Name}' does not support content-type '{content}'");
                    else
                    {
                        string volid = $"{storage.Name}:{content}/{fileName}";
                        storage.Volumes.RemoveAll(v => v.VolId == volid);
                        if (size > storage.Total - storage.Used)
                            answer = Answer.Fail(500, $"not enough space on storage '{storage.Name}'");
                        else
                        {
                            storage.Volumes.Add(new Volume { VolId = volid, Content = content, Size = size });
                            answer = Answer.Ok(cluster.StartTask(call.Node, "imgcopy", "", call.User, $"target file: {volid} ({size} bytes)"));
                        }
                    }
                }
                await Write(context, answer);
            });
        }

        private static void MapNetwork(Action<string, string, Func<Call, Answer>> On)
        {
            On("GET", "/nodes/{node}/network", call => Answer.Ok(call.Node.Networks.Select(n => new Dictionary<string, object>(n)).ToList()));

            // A new interface is pending (not active) until the network is reloaded.
            On("POST", "/nodes/{node}/network", call =>
            {
                string iface = call.Param("iface");
                string[] ports = (call.Param("bridge_ports") ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (string.IsNullOrEmpty(iface) || string.IsNullOrEmpty(call.Param("type")) || call.Node.FindNetwork(iface) != null
                    || ports.Any(p => call.Node.FindNetwork(p) == null))
                    return Answer.Fail(400, BadParameter);

                var network = new Dictionary<string, object> { { "active", 0L } };
                Apply(network, call.Parameters);
                call.Node.Networks.Add(network);
                return Answer.Ok(null);
            });

            On("PUT", "/nodes/{node}/network/{iface}", call =>
            {
                var network = call.Node.FindNetwork(call.Route("iface"));
                if (network == null || call.Param("type") != (string)network["type"])
                    return Answer.Fail(400, BadParameter);

                Apply(network, call.Parameters);
                return Answer.Ok(null);
            });

            On("PUT", "/nodes/{node}/network", call =>
            {
                foreach (var network in call.Node.Networks)
                {
                    network["active"] = 1L;
                    network["exists"] = 1L;
                }
                return Answer.Ok(call.Cluster.StartTask(call.Node, "srvreload", "networking", call.User, "reloading network config"));
            });
        }

        private static void Apply(Dictionary<string, object> network, Dictionary<string, object> parameters)
        {
            foreach (var parameter in parameters)
            {
                if (parameter.Key == "cidr")
                    Node.SetCidr(network, Convert.ToString(parameter.Value, CultureInfo.InvariantCulture));
                else
                    network[parameter.Key] = parameter.Value;
            }
        }

        private static void MapVms(Action<string, string, Func<Call, Answer>> On)
        {
            On("GET", "/nodes/{node}/qemu", call => Answer.Ok(call.Node.Vms.Select(vm => new Dictionary<string, object>
            {
                { "vmid", vm.Id }, { "name", vm.Config.GetValueOrDefault("name") }, { "status", vm.Status }
            }).ToList()));

            On("POST", "/nodes/{node}/qemu", call =>
            {
                if (!long.TryParse(call.Param("vmid"), out long vmid) || vmid < 100)
                    return Answer.Fail(400, BadParameter);

                if (call.Cluster.FindVm(vmid.ToString()) != null)
                    return Answer.Fail(500, $"unable to create VM {vmid} - VM {vmid} already exists");

                string refused = CheckDrives(call.Node, call.Parameters);
                if (refused != null)
                    return Answer.Fail(500, refused);

                var vm = new Vm { Id = vmid };
                SetConfig(vm, call.Parameters.Where(p => p.Key != "vmid"));
                call.Node.Vms.Add(vm);
                return Answer.Ok(call.Cluster.StartTask(call.Node, "qmcreate", vmid.ToString(), call.User, $"created VM {vmid}"));
            });

            On("GET", "/nodes/{node}/qemu/{vmid}/config", call => WithVm(call, vm => Answer.Ok(new Dictionary<string, object>(vm.Config))));

            On("POST", "/nodes/{node}/qemu/{vmid}/config", call => WithVm(call, vm =>
            {
                string refused = CheckDrives(call.Node, call.Parameters);
                if (refused != null)
                    return Answer.Fail(500, refused);

                SetConfig(vm, call.Parameters);
                return Answer.Ok(call.Cluster.StartTask(call.Node, "qmconfig", vm.Id.ToString(), call.User, $"update VM {vm.Id}: {string.Join(", ", call.Parameters.Keys)}"));
            }));

            On("POST", "/nodes/{node}/qemu/{vmid}/status/start", call => WithVm(call, vm =>
            {
                if (vm.Status == "running")
                    return Answer.Fail(500, $"VM {vm.Id} already running");

                // QEMU can't set up more guest memory than the node has free: the task fails and the VM stays stopped.
                if (vm.Memory > call.Node.FreeMemory())
                    return Answer.Ok(call.Cluster.StartTask(call.Node, "qmstart", vm.Id.ToString(), call.User,
                        $"start VM {vm.Id}\nkvm: cannot set up guest memory 'pc.ram': Cannot allocate memory", "start failed: QEMU exited with code 1"));

                vm.Status = "running";
                return Answer.Ok(call.Cluster.StartTask(call.Node, "qmstart", vm.Id.ToString(), call.User, $"start VM {vm.Id}"));
            }));

            On("POST", "/nodes/{node}/qemu/{vmid}/status/stop", call => WithVm(call, vm =>
            {
                vm.Status = "stopped";
                return Answer.Ok(call.Cluster.StartTask(call.Node, "qmstop", vm.Id.ToString(), call.User, $"stop VM {vm.Id}"));
            }));
        }

        private static Answer WithVm(Call call, Func<Vm, Answer> handler)
        {
            var vm = call.Node.Vms.FirstOrDefault(v => v.Id.ToString() == call.Route("vmid"));
            return vm == null
                ? Answer.Fail(500, $"Configuration file 'nodes/{call.Node.Name}/qemu-server/{call.Route("vmid")}.conf' does not exist")
                : handler(vm);
        }

        // Why the node refuses the drives of a VM config, or null. A drive's volume ("local-lvm:64", "file=local:iso/x.iso,media=cdrom")
        // must be on a storage of the node: a new disk or a disk volume on one that holds VM images, an ISO image only once uploaded.
        // "none", "cdrom" and device paths name no volume.
        private static string CheckDrives(Node node, Dictionary<string, object> parameters)
        {
            var drives = new[] { "ide", "sata", "scsi", "virtio", "efidisk", "tpmstate" };
            foreach (var parameter in parameters.Where(p => drives.Contains(p.Key.TrimEnd("0123456789".ToCharArray())) && p.Value is string))
            {
                string volume = ((string)parameter.Value).Split(',').Select(p => p.StartsWith("file=") ? p.Substring(5) : p).FirstOrDefault(p => !p.Contains('='));
                if (volume == null || volume.StartsWith("/") || !volume.Contains(':'))
                    continue;

                string name = volume.Substring(0, volume.IndexOf(':'));
                var storage = node.FindStorage(name);
                if (storage == null)
                    return $"storage '{name}' does not exist";
                if (volume.Substring(name.Length + 1).StartsWith("iso/"))
                {
                    if (!storage.Volumes.Any(v => v.VolId == volume))
                        return $"volume '{volume}' does not exist";
                }
                else if (!storage.Holds("images"))
                    return $"storage '{name}' does not support vm images";
            }
            return null;
        }

        // Sets config keys as sent; a network device given without a MAC address ("virtio,bridge=vmbr0") gets one.
        private static void SetConfig(Vm vm, IEnumerable<KeyValuePair<string, object>> parameters)
        {
            foreach (var parameter in parameters)
            {
                object value = parameter.Value;
                if (parameter.Key.StartsWith("net") && value is string device)
                {
                    string[] parts = device.Split(',');
                    if (!parts[0].Contains('='))
                    {
                        parts[0] += "=BC:24:11:" + string.Join(":", Guid.NewGuid().ToByteArray().Take(3).Select(b => b.ToString("X2")));
                        value = string.Join(",", parts);
                    }
                }
                vm.Config[parameter.Key] = value;
            }
        }

        #endregion

        #region Requests and replies

        // Parameters of a call: the query string, and a JSON (or form) body.
        private static async Task<Dictionary<string, object>> ReadParameters(HttpRequest request)
        {
            var parameters = new Dictionary<string, object>();
            foreach (var pair in request.Query)
                parameters[pair.Key] = pair.Value.ToString();

            if (request.HasJsonContentType())
            {
                if (await JsonNode.ParseAsync(request.Body) is JsonObject body)
                    foreach (var pair in body)
                        parameters[pair.Key] = Cluster.ToValue(pair.Value);
            }
            else if (request.HasFormContentType)
            {
                foreach (var pair in await request.ReadFormAsync())
                    parameters[pair.Key] = pair.Value.ToString();
            }

            return parameters;
        }

        private static async Task Write(HttpContext context, Answer answer)
        {
            context.Response.StatusCode = answer.Status;
            context.Features.Get<IHttpResponseFeature>().ReasonPhrase = answer.Reason;
            context.Response.ContentType = "application/json;charset=UTF-8";
            await context.Response.WriteAsync(JsonSerializer.Serialize(new Dictionary<string, object> { { "data", answer.Data } }));
        }

        private class Answer
        {
            public int Status { get; private set; }
            public string Reason { get; private set; }
            public object Data { get; private set; }

            public static Answer Ok(object data) => new Answer { Status = 200, Reason = "OK", Data = data };
            public static Answer Fail(int status, string reason) => new Answer { Status = status, Reason = reason };
        }

        private class Call
        {
            private readonly HttpContext _context;

            public Call(HttpContext context, Dictionary<string, object> parameters, Cluster cluster)
            {
                _context = context;
                Parameters = parameters;
                Cluster = cluster;
                NodeName = Route("node");
                Node = NodeName == null ? null : cluster.FindNode(NodeName);
            }

            public Dictionary<string, object> Parameters { get; }
            public Cluster Cluster { get; }
            public string NodeName { get; }
            public Node Node { get; }
            public string User => _context.Items["user"] as string;

            public string Route(string name) => _context.Request.RouteValues[name] as string;

            public string Param(string name) =>
                Parameters.TryGetValue(name, out object value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
        }

        #endregion
    }
}
