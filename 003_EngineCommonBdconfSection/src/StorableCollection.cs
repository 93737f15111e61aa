/*
 * Groups storable containers so that storing, restoring and resetting to defaults each forward to
 * every element of Collection in list order. Restore reads from one shared reader, so elements
 * must be restored in the same order they were stored. StorableContainer elements each read up to
 * their own '.' line.
 */
using System;
using System.Collections.Generic;

namespace EvveVex.SmartDeployment.Engine.Common {
  public abstract class StorableCollection : IStorableContainer {
    public abstract List<IStorableContainer> Collection { get; }
    #region Protected Methods
    protected void forEachStorableElement(Action<IStorableContainer> action)  {
      Collection.ForEach(container => {
        action(container);
      });
    }
    #endregion
    #region Public Methods
    public virtual void StoreContainer(System.Text.StringBuilder storage) {
      forEachStorableElement(container => container.StoreContainer(storage));
    }

    public virtual void RestoreContainer(System.IO.StringReader reader) {
      forEachStorableElement(container => container.RestoreContainer(reader));
    }

    public virtual void Default() {
      forEachStorableElement(delegate (IStorableContainer container) {
        container.Default();
      });
    }
    #endregion
  }
}
