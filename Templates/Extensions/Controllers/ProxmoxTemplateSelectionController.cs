using System.Threading.Tasks;
using EvveVex.SmartDeployment.Extensions.Depot;

namespace EvveVex.SmartDeployment.Extensions.Controllers
{
    /// <summary>
    /// Lists the templates of the engine's depot and loads the chosen one, through the engine's selection template.
    /// </summary>
    public class ProxmoxTemplateSelectionController
    {
        private readonly EngineController _controller;
        private readonly TemplateSelectionTemplate _template;

        /// <summary>
        /// Creates a selection controller on a started engine.
        /// </summary>
        /// <param name="controller">The engine controller</param>
        public ProxmoxTemplateSelectionController(EngineController controller)
        {
            _controller = controller;
            _template = (TemplateSelectionTemplate)controller.Engine.SelectionTemplate;
        }

        /// <summary>
        /// Gets the templates offered and the one chosen.
        /// </summary>
        public TemplateSelectionConfiguration Configuration => _template.Configuration;

        /// <summary>
        /// Lists the enabled templates into <see cref="TemplateSelectionConfiguration.AvailableTemplates"/>.
        /// </summary>
        public Task<StepRunResult> DiscoverOptions()
        {
            return _controller.RunStep(_template, "DiscoverOptions");
        }

        /// <summary>
        /// Loads the template <see cref="TemplateSelectionConfiguration.TemplateId"/> names.
        /// </summary>
        public Task<StepRunResult> Select()
        {
            return _controller.RunStep(_template, "Select");
        }
    }
}
