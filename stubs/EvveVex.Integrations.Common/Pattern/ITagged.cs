// Stand-in for EvveVex.Integrations.Common.Pattern.ITagged<T> of the maker's shared library.
namespace EvveVex.Integrations.Common.Pattern
{
    /// <summary>
    /// An object that carries a tag.
    /// </summary>
    /// <typeparam name="T">Type of the tag.</typeparam>
    public interface ITagged<T>
    {
        /// <summary>
        /// Gets or sets a tag associated with the object.
        /// </summary>
        T Tag { get; set; }
    }
}
