using EvveVex.SmartDeployment.Engine.Common;
using System.Text;

namespace EvveVex.SmartDeployment.Engine.Model.Depot
{
    /// <summary>
    /// Template descriptor.
    /// </summary>
    /// <remarks>Use this class to identify a template by its ID.</remarks>
    public class TemplateMetadataDescriptor : StorableContainer
    {
        /// <summary>
        /// The ID (type name) of the described template.
        /// </summary>
        public string Id;
        /// <summary>
        /// The name (title) of the described template.
        /// </summary>
        public string Name;

        /// <summary>
        /// Gets the template ID (type name) for <paramref name="type"/>.
        /// </summary>
        /// <param name="type">Type to get the ID of</param>
        /// <returns>Template ID of <paramref name="type"/></returns>
        public static string GetId(System.Type type)
        {
            // This is the simple name without a namespace, so types with the same name in
            // different namespaces get the same ID.
            return type.Name;
        }

        /// <summary>
        /// Returns the descriptor ID.
        /// </summary>
        /// <returns>Descriptor ID</returns>
        public override string ToString()
        {
            // This returns null when Id has not been set or restored.
            return Id;
        }

        /// <summary>
        /// Restores a serialized value.
        /// </summary>
        /// <param name="name">The value identifier</param>
        /// <param name="value">The serialized value</param>
        /// <returns>True if <paramref name="name"/> was set, false if not</returns>
        public override bool Restore(string name, string value)
        {
            // Name is stored under the key "Description", not "Name". The key here must match the
            // one written in Store, or the title is lost on the round trip.
            switch (name)
            {
                case "Id":
                    Id = RestoreString(value);
                    break;
                case "Description":
                    Name = RestoreString(value);
                    break;
                default:
                    // Unknown keys are reported as unhandled rather than rejected, so the caller
                    // decides what to do with them.
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Serializes this object to a memory structure.
        /// </summary>
        /// <param name="storage">The memory structure to write to</param>
        public override void Store(StringBuilder storage)
        {
            // These key names must stay in step with Restore. Renaming one here without the other
            // breaks reading stored data.
            StoreString(storage, "Id", Id);
            StoreString(storage, "Description", Name);
        }
    }
}
