// Stand-in for EvveVex.Integrations.Common.Management.ServerComponent and the adding of server roles and features
// (maker's shared library): through the Server Manager WMI provider (root\Microsoft\Windows\ServerManager,
// MSFT_ServerManagerDeploymentTasks) with the real System.Management.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Threading;
using EvveVex.Integrations.Common.Core;

namespace EvveVex.Integrations.Common.Management
{
    /// <summary>
    /// Windows Server roles and features; the description is the feature's unique name.
    /// </summary>
    public enum ServerComponent
    {
        /// <summary>Failover clustering.</summary>
        [Description("Failover-Clustering")]
        FailoverClustering,

        /// <summary>Multipath I/O.</summary>
        [Description("Multipath-IO")]
        MultipathIO
    }

    /// <summary>
    /// Adding server roles and features to a host.
    /// </summary>
    public interface IServerComponentService
    {
        /// <summary>Adds a role or feature (with its sub-features) and waits for the end.</summary>
        /// <param name="component">The role or feature.</param>
        /// <param name="includeManagementTools">Also adds its management tools.</param>
        /// <param name="restartNeeded">Whether the host must restart to finish.</param>
        void AddServerComponent(ServerComponent component, bool includeManagementTools, out bool restartNeeded);
    }

    public partial class EvveVexManagementService
    {
        private const string ServerManagerNamespace = @"root\Microsoft\Windows\ServerManager";
        private const uint RequestInProgress = 0;
        private const uint RequestCompleted = 1;

        /// <summary>
        /// The unique names of the management tools of the roles and features that have some.
        /// </summary>
        private static readonly Dictionary<ServerComponent, string[]> ManagementTools = new Dictionary<ServerComponent, string[]>
        {
            { ServerComponent.FailoverClustering, new[] { "RSAT-Clustering", "RSAT-Clustering-Mgmt", "RSAT-Clustering-PowerShell" } }
        };

        /// <inheritdoc />
        public void AddServerComponent(ServerComponent component, bool includeManagementTools, out bool restartNeeded)
        {
            var scope = GetScope(ServerManagerNamespace);
            using (var tasks = new ManagementClass(scope, new ManagementPath("MSFT_ServerManagerDeploymentTasks"), null))
            using (var descriptorClass = new ManagementClass(scope, new ManagementPath("MSFT_ServerManagerServerComponentDescriptor"), null))
            {
                var names = new[] { component.GetDescription() };
                string[] tools;
                if (includeManagementTools && ManagementTools.TryGetValue(component, out tools))
                    names = names.Concat(tools).ToArray();
                var descriptors = names.Select(n =>
                {
                    var descriptor = descriptorClass.CreateInstance();
                    descriptor["UniqueName"] = n;
                    return descriptor.GetText(TextFormat.WmiDtd20);
                }).ToArray();

                var inParams = tasks.GetMethodParameters("AddServerComponentAsync");
                inParams["ServerComponentDescriptors"] = descriptors;
                inParams["ScanForUpdates"] = false;
                var installed = RunServerManagerRequest(tasks, "AddServerComponentAsync", inParams, "GetAlterationRequestState", "AlterationRequestState",
                    string.Format("Adding {0} on {1} failed.", names[0], Server));
                restartNeeded = installed.Any(c => Convert.ToBoolean(c["RestartNeeded"]));
            }
        }

        /// <summary>
        /// Starts an asynchronous Server Manager request and polls its state until it completes; returns the server
        /// components it answers with.
        /// </summary>
        private static ManagementBaseObject[] RunServerManagerRequest(ManagementClass tasks, string method, ManagementBaseObject inParams,
            string stateMethod, string stateName, string failure)
        {
            var requestGuid = Guid.NewGuid().ToString();
            inParams["RequestGuid"] = requestGuid;
            tasks.InvokeMethod(method, inParams, null);

            var stateParams = tasks.GetMethodParameters(stateMethod);
            stateParams["RequestGuid"] = requestGuid;
            while (true)
            {
                var outParams = tasks.InvokeMethod(stateMethod, stateParams, null);
                var requestState = Convert.ToUInt32(((ManagementBaseObject)outParams[stateName])["RequestState"]);
                if (requestState == RequestCompleted)
                    return outParams["ServerComponents"] as ManagementBaseObject[] ?? new ManagementBaseObject[0];
                if (requestState != RequestInProgress)
                    throw new InvalidOperationException(failure);
                Thread.Sleep(1000);
            }
        }
    }
}
