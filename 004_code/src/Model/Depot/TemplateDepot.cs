using System;
using System.Linq;

namespace EvveVex.SmartDeployment.Engine.Model.Depot
{
    /// <summary>
    /// Template library abstract.
    /// </summary>
    public abstract class TemplateDepot
    {
        /// <summary>
        /// Gets all templates accessible in the current depot.
        /// </summary>
        public abstract TemplateMetadata[] Templates { get; }

        /// <summary>
        /// Gets the template meta holding the template used by self-deployment page generation process.
        /// </summary>
        public abstract TemplateMetadata SelectionTemplate { get; }

        /// <summary>
        /// Resets template availability by resetting the underlying data source.
        /// </summary>
        public virtual void ResetAvailability() { }

        /// <summary>
        /// Returns metadata for a template descriptor.
        /// </summary>
        /// <param name="descriptor">Descriptor to look up metadata for</param>
        /// <returns>Template metadata for <paramref name="descriptor"/></returns>
        /// <exception cref="InvalidOperationException">No template metadata available for <paramref name="descriptor"/></exception>
        public TemplateMetadata FromDescriptor(TemplateMetadataDescriptor descriptor)
        {
            // Any exception from the lookup is rewrapped, including the one First throws when
            // nothing matches, so callers only have to catch InvalidOperationException.
            try
            {
                // Templates are matched by Id alone, which is the simple type name. The
                // descriptor's Name is ignored, and the first match wins if two templates share a
                // type name.
                return Templates.First(meta => meta.Id == descriptor.Id);
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"Descriptor {descriptor} not found", e);
            }
        }
    }
}
