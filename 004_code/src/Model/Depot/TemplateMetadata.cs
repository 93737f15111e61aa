using System;

namespace EvveVex.SmartDeployment.Engine.Model.Depot
{
    /// <summary>
    /// A template description.
    /// </summary>
    public class TemplateMetadata
    {
        /// <summary>
        /// Template type.
        /// </summary>
        public Type Type;
        /// <summary>
        /// A value indicating whether the template is enabled.
        /// </summary>
        public bool Enabled;
        /// <summary>
        /// Template's display name.
        /// </summary>
        public string Title;
        /// <summary>
        /// Template's description.
        /// </summary>
        public string Description;
        /// <summary>
        /// UI weight of the template (used for sorting).
        /// </summary>
        public int Weight;

        /// <summary>
        /// Gets the template type ID.
        /// </summary>
        public string Id => TemplateMetadataDescriptor.GetId(Type);

        /// <summary>
        /// Gets the template caption.
        /// </summary>
        public string Caption => !string.IsNullOrEmpty(Title) ? Title : Type.Name;

        /// <summary>
        /// Gets a descriptor for this template.
        /// </summary>
        public TemplateMetadataDescriptor Descriptor => new TemplateMetadataDescriptor { Id = Id, Name = Title };

        /// <summary>
        /// Instantiates a template of this metadata.
        /// </summary>
        /// <returns>The created template</returns>
        public TemplateBase CreateTemplate()
        {
            // Passing true allows a non-public parameterless constructor, so template classes can
            // keep their constructors protected. The cast throws if Type does not derive from
            // TemplateBase.
            var model = (TemplateBase)Activator.CreateInstance(Type, true);
            // The back-link is set only after construction, so a template's constructor cannot use
            // TemplateMetadata or Caption, which reads through it.
            model.TemplateMetadata = this;
            return model;
        }
    }
}
