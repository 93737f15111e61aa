using System.Threading.Tasks;
using EvveVex.SmartDeployment.Extensions.Controllers;

namespace EvveVex.SmartDeployment.Templates.ProxmoxGuestOS
{
    /// <summary>
    /// What the wizard runs on the Proxmox guest OS deployment template.
    /// </summary>
    public interface IProxmoxGuestOsTemplateController
    {
        /// <summary>
        /// Logs in to the cluster of <see cref="IProxmoxGuestOsConfiguration.ClusterConnection"/> and queries its nodes,
        /// storages, disks, adapters and bridges into the configuration.
        /// </summary>
        Task<StepRunResult> QueryData();

        /// <summary>
        /// Loads the XML template of <see cref="IProxmoxGuestOsConfiguration.XmlConfigurationPath"/> into the configuration.
        /// </summary>
        Task<StepRunResult> LoadXmlConfiguration();

        /// <summary>
        /// Validates the deployment and builds its workflow.
        /// </summary>
        Task<StepRunResult> BuildWorkflow();

        /// <summary>
        /// Runs the deployment workflow.
        /// </summary>
        Task<StepRunResult> Deploy();
    }

    /// <summary>
    /// Runs the steps of the loaded <see cref="ProxmoxGuestOsDeploymentTemplate"/>.
    /// </summary>
    public class ProxmoxGuestOsDeploymentTemplateController : TemplateControllerBase, IProxmoxGuestOsTemplateController
    {
        /// <summary>
        /// Creates the controller of the Proxmox template the engine has loaded.
        /// </summary>
        /// <param name="controller">The engine controller</param>
        public ProxmoxGuestOsDeploymentTemplateController(EngineController controller) : base(controller)
        {
        }

        /// <summary>
        /// Gets the template's configuration.
        /// </summary>
        public ProxmoxGuestOsDeploymentConfiguration Configuration => ((ProxmoxGuestOsDeploymentTemplate)Template).Configuration;

        /// <inheritdoc />
        public Task<StepRunResult> QueryData()
        {
            return RunStep("QueryData");
        }

        /// <inheritdoc />
        public Task<StepRunResult> LoadXmlConfiguration()
        {
            return RunStep("LoadXmlConfiguration");
        }

        /// <inheritdoc />
        public Task<StepRunResult> BuildWorkflow()
        {
            return RunStep("BuildWorkflow");
        }

        /// <inheritdoc />
        public async Task<StepRunResult> Deploy()
        {
            var deploy = await RunStep("Deploy");
            if (deploy.IsFaulted)
                return deploy;
            var finish = await RunStep("Finish");
            return new StepRunResult(System.Linq.Enumerable.Concat(deploy.Actions, finish.Actions));
        }
    }
}
