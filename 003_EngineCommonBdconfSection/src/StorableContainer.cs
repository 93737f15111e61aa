/*
 * Stores an item as its own block of lines. Storing writes the fields and then the end line;
 * restoring parses each line until an end line or end of input. Several containers can therefore
 * follow one another in one stream.
 */
using System.IO;
using System.Text;

namespace EvveVex.SmartDeployment.Engine.Common {
  public abstract class StorableContainer : StorableItem, IStorableContainer {
    #region Public Methods
    public void RestoreContainer(StringReader reader) {
      string line;
      while (!Parser.IsEnd(line = reader.ReadLine())) {
        // Each line is parsed on its own, and parts that no Restore override claims are dropped.
        restore(Parser.GetParts(line));
      }
    }

    public void StoreContainer(StringBuilder storage) {
      Store(storage);
      StoreEnd(storage);
    }

    /// <summary>
    /// Unlike StoreContainer, writes no end line.
    /// </summary>
    public string GetString() {
      StringBuilder builder = new StringBuilder();
      Store(builder);
      return builder.ToString();
    }

    public virtual void Default() {
      // Override this as needed for default values
    }
    #endregion
  }
}
