using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using EvveVex.SmartDeployment.Engine.Workflow;
using EvveVex.SmartDeployment.Extensions.Controllers;
using EvveVex.SmartDeployment.Extensions.Depot;
using EvveVex.SmartDeployment.Templates.Config;
using EvveVex.SmartDeployment.Templates.ProxmoxGuestOS;
using SmartDeployment.Tests.ProxmoxSDK;
using Xunit;

namespace SmartDeployment.Tests.Templates
{
    /// <summary>
    /// The engine and the Proxmox template started as the wizard starts them (WizardController.GetInstance and
    /// Cluster.Initialize), and the template's steps called as Cluster.cs calls them.
    /// </summary>
    internal sealed class TemplateSession : IDisposable
    {
        public static readonly string TwoNodes = Path.Combine(AppContext.BaseDirectory, "Templates", "proxmox-two-nodes.json");

        public EngineController EngineController { get; }
        public ProxmoxGuestOsDeploymentTemplateController TemplateCtrl { get; }
        public TemplateProgressController2 TemplateProgress { get; }
        public List<string> Tasks { get; } = new List<string>();

        public IProxmoxGuestOsConfiguration Configuration => TemplateCtrl.Configuration;

        public TemplateSession()
        {
            var depot = new ProxmoxTemplateDepot();
            var engine = new WinEngine(depot);
            EngineController = new EngineController(engine);
            EngineController.Start();

            var selectionCtrl = new ProxmoxTemplateSelectionController(EngineController);
            Assert.False(selectionCtrl.DiscoverOptions().Result.IsFaulted);
            var deploymentType = typeof(ProxmoxGuestOsDeploymentTemplate);
            selectionCtrl.Configuration.TemplateId = selectionCtrl.Configuration.AvailableTemplates
                .First(m => m.Type.IsSubclassOf(deploymentType) || m.Type == deploymentType).Id;
            Assert.False(selectionCtrl.Select().Result.IsFaulted);

            TemplateCtrl = new ProxmoxGuestOsDeploymentTemplateController(EngineController);
            TemplateProgress = new TemplateProgressController2(TemplateCtrl);
            TemplateProgress.TaskChanged += Tasks.Add;
        }

        /// <summary>
        /// Cluster.ConnectAndQueryData.
        /// </summary>
        public StepRunResult ConnectAndQueryData(string address = "127.0.0.1", string password = ProxmoxServerFixture.Password, string user = ProxmoxServerFixture.User)
        {
            Configuration.ClusterConnection = new StorableConnectionData { Host = address, Credential = new NetworkCredential(user, password) };
            TemplateProgress.Reset();
            return TemplateCtrl.QueryData().Result;
        }

        /// <summary>
        /// Cluster.LoadXmlConfiguration with the user's answer to the expert pool question; returns the names of the
        /// failed actions of each run.
        /// </summary>
        public List<string[]> LoadXmlConfiguration(string fileName, bool loadExpertPool)
        {
            var results = new List<string[]>();
            Configuration.XmlConfigurationPath = fileName;
            Configuration.ExpertPoolConfigPopupShown = false;
            while (results.Count < 3)
            {
                var result = TemplateCtrl.LoadXmlConfiguration().Result;
                var failed = result.Actions.Where(a => a.Result == EvveVex.SmartDeployment.Engine.Model.OperationActionResult.Fail).ToArray();
                results.Add(failed.Select(a => a.Name).ToArray());
                if (Configuration.ExpertPoolConfigPopupShown)
                    break;
                if (failed.Length == 1 && failed[0].Name == "BuildConfiguration")
                {
                    Configuration.LoadExpertPoolConfigEnabled = loadExpertPool;
                    Configuration.ExpertPoolConfigPopupShown = true;
                }
            }
            return results;
        }

        public void Dispose()
        {
            EngineController.Exit();
            EngineController.Engine.Dispose();
        }
    }
}
