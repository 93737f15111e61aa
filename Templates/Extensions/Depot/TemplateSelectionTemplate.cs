using System.Linq;
using EvveVex.SmartDeployment.Engine.Model;
using EvveVex.SmartDeployment.Engine.Model.Config;
using EvveVex.SmartDeployment.Engine.Model.Depot;
using EvveVex.SmartDeployment.Engine.Workflow;

namespace EvveVex.SmartDeployment.Extensions.Depot
{
    /// <summary>
    /// What the selection template works on: the templates offered and the one chosen.
    /// </summary>
    public class TemplateSelectionConfiguration : ConfigurationBase
    {
        /// <summary>
        /// Gets or sets the enabled templates of the depot.
        /// </summary>
        public TemplateMetadata[] AvailableTemplates { get; set; } = new TemplateMetadata[0];

        /// <summary>
        /// Gets or sets the id of the template to load.
        /// </summary>
        public string TemplateId { get; set; }
    }

    /// <summary>
    /// The template the engine starts with: it lists the depot's templates and loads the chosen one.
    /// </summary>
    public class TemplateSelectionTemplate : MetaConfigurationTemplate<TemplateSelectionConfiguration>
    {
        /// <summary>
        /// Gets the steps and actions: DiscoverOptions lists the templates, Select loads the chosen one.
        /// </summary>
        public override string[] Meta => new[]
        {
            "Steps\n\tDiscoverOptions|Title=Discover templates\n\tSelect|Title=Load the template\n.\n" +
            "Actions\n\tDiscover|Title=List the templates|NoRetry=True|Installation\n\tLoad|Title=Load the template|NoRetry=True|Installation\n.\n" +
            "@DiscoverOptions\nDiscover\n@Select\nLoad\n.\n"
        };

        /// <summary>
        /// Binds the actions to the engine's depot.
        /// </summary>
        public override void SetMethods()
        {
            SetMethod("Discover", parent =>
            {
                Configuration.AvailableTemplates = ((WinEngine)Engine).Depot.Templates.Where(t => t.Enabled).OrderBy(t => t.Weight).ToArray();
                return OperationActionResult.Passed;
            });
            SetMethod("Load", parent =>
            {
                var engine = (WinEngine)Engine;
                engine.LoadTemplate(engine.Depot.FromDescriptor(new TemplateMetadataDescriptor { Id = Configuration.TemplateId }));
                return OperationActionResult.Passed;
            });
        }
    }
}
