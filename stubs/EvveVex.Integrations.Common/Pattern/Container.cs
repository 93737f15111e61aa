// Stand-in for EvveVex.Integrations.Common.Pattern.Container<T> of the maker's shared library.
namespace EvveVex.Integrations.Common.Pattern
{
    /// <summary>
    /// An object that holds one data item.
    /// </summary>
    /// <typeparam name="T">Type of the data item.</typeparam>
    public class Container<T>
    {
        /// <summary>
        /// Creates a container for the given item.
        /// </summary>
        public Container(T dataItem)
        {
            DataItem = dataItem;
        }

        /// <summary>
        /// Gets the data item.
        /// </summary>
        public T DataItem { get; private set; }
    }
}
