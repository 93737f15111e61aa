using EvveVex.Integrations.Common.Pattern;
using EvveVex.SmartDeployment.Engine.Common;
using System.Text;

namespace EvveVex.SmartDeployment.Engine.Model
{
    /// <summary>
    /// Executable operation.
    /// </summary>
    public abstract class Operation : StorableItem, ITagged<string>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        protected Operation()
        {
            // The default name is the hash of a fresh GUID written in hex. For example, -10
            // becomes "FFFFFFF6", so it is at most 8 digits and has no sign. It is only a 32-bit
            // value, so uniqueness is likely but not guaranteed.
            Name = System.Guid.NewGuid().GetHashCode().ToString("X");
        }

        /// <summary>
        /// Gets or sets operation name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets operation title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets an alternative title.
        /// </summary>
        public string AltTitle { get; set; }

        /// <summary>
        /// Gets the operation caption.
        /// </summary>
        public string Caption
        {
            get
            {
                // An empty title falls back to Name, which the constructor always fills. Caption
                // is therefore non-empty unless Name is later cleared.
                if (string.IsNullOrEmpty(Title))
                    return Name;
                return Title;
            }
        }

        /// <summary>
        /// Gets or sets a tag associated with the object.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Gets the operation caption.
        /// </summary>
        /// <returns>Operation caption</returns>
        public override string ToString()
        {
            return Caption;
        }

        /// <summary>
        /// Serializes this object to a memory structure.
        /// </summary>
        /// <param name="storage">The memory structure to write to</param>
        public override void Store(StringBuilder storage)
        {
            base.Store(storage);
            // Name is written as a positional tag rather than as a keyed value. RestoreTag reads
            // it back at index 0 once the base class declines that index.
            StoreTag(storage, Name);
            StoreString(storage, "AltTitle", AltTitle);
            StoreString(storage, "Title", Title);
            StoreString(storage, "Tag", Tag);
        }

        /// <summary>
        /// Restores a serialized tag.
        /// </summary>
        /// <param name="i">Tag position index</param>
        /// <param name="value">Tag value</param>
        /// <returns>True if the tag was set, false if not</returns>
        public override bool RestoreTag(int i, string value)
        {
            // The base class gets first claim on every tag index. Only indexes it does not handle
            // are considered here.
            if (base.RestoreTag(i, value))
                return true;

            // Only index 0 maps to Name. Any other index is reported as unhandled.
            if (i == 0)
                Name = RestoreString(value);
            else
                return false;

            return true;
        }

        /// <summary>
        /// Restores a serialized value.
        /// </summary>
        /// <param name="name">The value identifier</param>
        /// <param name="value">The serialized value</param>
        /// <returns>True if <paramref name="name"/> was set, false if not</returns>
        public override bool Restore(string name, string value)
        {
            // Base keys take precedence, so a key the base class handles never reaches the cases
            // below.
            if (base.Restore(name, value))
                return true;

            switch (name)
            {
                case "AltTitle":
                    AltTitle = RestoreString(value);
                    break;
                case "Title":
                    Title = RestoreString(value);
                    break;
                case "Tag":
                    Tag = RestoreString(value);
                    break;
                default:
                    return false;
            }

            return true;
        }
    }
}
