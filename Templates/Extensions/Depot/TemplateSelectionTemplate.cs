using System.Linq;
using System.Text;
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

        /// <summary>
        /// Serializes this object to a memory structure.
        /// </summary>
        /// <param name="storage">The memory structure to write to</param>
        public override void Store(StringBuilder storage)
        {
            base.Store(storage);
            StoreString(storage, "TemplateId", TemplateId);
        }

        /// <summary>
        /// Restores a serialized value.
        /// </summary>
        /// <param name="name">The value identifier</param>
        /// <param name="value">The serialized value</param>
        /// <returns>True if <paramref name="name"/> was set, false if not</returns>
        public override bool Restore(string name, string value)
        {
            if (name != "TemplateId")
                return base.Restore(name, value);
            TemplateId = RestoreString(value);
            return true;
        }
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
