using System.Threading.Tasks;
using EvveVex.SmartDeployment.Engine.Model;

namespace EvveVex.SmartDeployment.Extensions.Controllers
{
    /// <summary>
    /// Base of the controllers of one loaded template: runs the template's steps through the engine controller.
    /// </summary>
    public abstract class TemplateControllerBase
    {
        /// <summary>
        /// Creates a controller of the template <paramref name="controller"/>'s engine has loaded.
        /// </summary>
        /// <param name="controller">The engine controller</param>
        protected TemplateControllerBase(EngineController controller)
        {
            EngineController = controller;
            Template = controller.Engine.Template;
        }

        /// <summary>
        /// Gets the engine controller.
        /// </summary>
        public EngineController EngineController { get; }

        /// <summary>
        /// Gets the template.
        /// </summary>
        public TemplateBase Template { get; }

        /// <summary>
        /// Runs the template's step <paramref name="stepName"/>.
        /// </summary>
        /// <param name="stepName">The step name</param>
        /// <returns>The step's result</returns>
        protected Task<StepRunResult> RunStep(string stepName)
        {
            return EngineController.RunStep(Template, stepName);
        }
    }
}
