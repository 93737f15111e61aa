/*
 * Creates virtual disk templates for the servers of the group marked OurGroup. A lone server gets
 * one Standard template. With more servers, each unordered pair gets a mirrored template, or only
 * pairs with the server chosen by ServerId. CreateTemplate skips a pair when an existing
 * template's pools are owned by exactly those servers, or when either server has no disk pool.
 * GenerateTemplateName builds an alias from host names and falls back to a GUID on a clash. Pools
 * and templates are read once before any template is created.
 */
using System;
using System.Linq;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

#pragma warning disable 1591

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class TemplateInstallAction : ExecutiveAction<TemplateInstallResult>
    {
        private const string StoragePoolAlias = "SP";

        public string ServerId { get; set; }

        public override TemplateInstallResult Execute()
        {
            var result = base.Execute() ?? new TemplateInstallResult();

            try
            {
                // Get the servers of our group
                var storageProxy = ServiceProxy.Connect(ComputerName, Credential).StorageProxy;
                // First throws if no group is marked OurGroup, and the lookup by ServerId throws
                // if no server of the group matches. Both errors are logged and rethrown.
                var ourGroup = storageProxy.GetServerGroups().First(g => g.OurGroup);
                var servers = storageProxy.GetServers().Where(s => s.GroupId.Equals(ourGroup.Id)).ToArray();

                var firstServers = servers;
                var secondServers = servers.ToArray();

                var byId = false;
                if (!string.IsNullOrWhiteSpace(ServerId))
                {
                    firstServers = new[] { servers.First(s => s.Id.Equals(ServerId, StringComparison.OrdinalIgnoreCase)) };
                    byId = true;
                }

                var pools = storageProxy.GetDiskPools();
                var templates = storageProxy.GetVirtualDiskTemplates();

                // A lone server gets a template with no second server. With zero servers the loops
                // below run no iterations, so nothing is created.
                if (servers.Length == 1)
                {
                    CreateTemplate(storageProxy, firstServers[0], null, pools, templates);
                }
                else
                {
                    // With servers A, B and C and no ServerId, i runs over A and B and j starts
                    // after i, giving (A,B), (A,C) and (B,C). With ServerId = B, i runs once and j
                    // covers all servers, pairing B with A and with C.
                    for (var i = 0; i < (byId ? 1 : firstServers.Length - 1); i++)
                    {
                        for (var j = i + (byId ? 0 : 1); j < secondServers.Length; j++)
                        {
                            // secondServers is a copy of the array holding the same objects, so
                            // this reference check skips pairing the chosen server with itself.
                            if (firstServers[i] == secondServers[j])
                                continue;

                            CreateTemplate(storageProxy, firstServers[i], secondServers[j], pools, templates);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            result.State = ResultState.Success;
            return result;
        }

        /// <summary>
        /// Returns without creating anything when an existing template already covers this server
        /// set, or when either server owns no disk pool.
        /// </summary>
        private static void CreateTemplate(ServiceProxy proxy, ServerHostData firstServer, ServerHostData secondServer, DiskPoolData[] pools, VirtualDiskTemplateData[] templates)
        {
            if (templates.Any(
                t =>
                {
                    // The owners of the template's two pools and the pair's ids are compared as
                    // sorted sequences, so order does not matter. A template with no second pool
                    // gives a null owner, which matches a null secondServer.
                    var poolServerIds = new[]
                    {
                        pools.Where(p => p.Id.Equals(t.FirstDiskPoolId)).Select(p => p.ServerId).First(),
                        pools.Where(p => p.Id.Equals(t.SecondDiskPoolId)).Select(p => p.ServerId).FirstOrDefault()
                    };
                    var serverIds = new[]
                    {
                        firstServer.Id,
                        secondServer?.Id
                    };

                    return poolServerIds.OrderBy(i => i).SequenceEqual(serverIds.OrderBy(i => i));
                }))
                return;           

            // The first pool found for each server is used, and the first server's pool also
            // serves as the default snapshot pool.
            var firstPool = pools.FirstOrDefault(p => p.ServerId.Equals(firstServer.Id));
            if (firstPool == null)
                return;

            DiskPoolData secondPool = null;
            if (secondServer != null)
            {
                secondPool = pools.FirstOrDefault(p => p.ServerId.Equals(secondServer.Id));
                if (secondPool == null)
                    return;
            }

            var templateName = GenerateTemplateName(firstServer, secondServer, templates);

            // Two pools give a MultipathMirrored template and one pool a Standard one. The
            // template alias and the virtual disk alias share the generated name.
            var template = new VirtualDiskTemplateData
            {
                Alias = templateName,
                DefaultSnapshotPoolId = firstPool.Id,
                FirstDiskPoolId = firstPool.Id,
                SecondDiskPoolId = secondPool?.Id,
                VirtualDiskType = secondPool != null ? VirtualDiskType.MultipathMirrored : VirtualDiskType.Standard,
                VirtualDiskAlias = templateName,
                UseRedundantMirrorMappings = true
            };

            proxy.CreateVirtualDiskTemplate(template);
        }

        private static string GenerateTemplateName(ServerHostData firstServer, ServerHostData secondServer, VirtualDiskTemplateData[] templates)
        {
            // Hosts "alpha" and "beta" give "SP-alpha-beta", and a lone "alpha" gives "SP-alpha".
            // If an existing alias equals the name, ignoring case, a new GUID string is used
            // instead.
            var name = $"{StoragePoolAlias}-{firstServer.HostName}";
            name = secondServer == null ? name : $"{name}-{secondServer.HostName}";

            if (templates.Any(t => name.Equals(t.Alias, StringComparison.OrdinalIgnoreCase)))
                name = Guid.NewGuid().ToString();

            return name;
        }
    }
}
