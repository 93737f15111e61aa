using EvveVex.SmartDeployment.Engine.Model.Depot;
using EvveVex.SmartDeployment.Templates.ProxmoxGuestOS;

namespace EvveVex.SmartDeployment.Extensions.Depot
{
    /// <summary>
    /// The templates of the Proxmox deployment wizard.
    /// </summary>
    public class ProxmoxTemplateDepot : TemplateDepot
    {
        private static readonly TemplateMetadata[] ProxmoxTemplates =
        {
            new TemplateMetadata
            {
                Type = typeof(ProxmoxGuestOsDeploymentTemplate),
                Enabled = true,
                Title = "Proxmox storage server deployment",
                Description = "Deploys a storage server VM on each chosen node of a Proxmox VE cluster.",
                Weight = 1
            }
        };

        private static readonly TemplateMetadata Selection = new TemplateMetadata { Type = typeof(TemplateSelectionTemplate), Title = "Template selection" };

        /// <summary>
        /// Gets the Proxmox guest OS deployment template.
        /// </summary>
        public override TemplateMetadata[] Templates => ProxmoxTemplates;

        /// <summary>
        /// Gets the template that lists and loads the others.
        /// </summary>
        public override TemplateMetadata SelectionTemplate => Selection;
    }
}
