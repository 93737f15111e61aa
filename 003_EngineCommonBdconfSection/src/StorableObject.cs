/*
 * Base for items that can be nested as a braced value inside another item's field.
 */
namespace EvveVex.SmartDeployment.Engine.Common {
  public abstract class StorableObject : StorableItem {
  }
}
