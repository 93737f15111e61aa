/*
 * Abstract factory base whose subclasses build an instance of T from a list of string parts.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;

namespace EvveVex.SmartDeployment.Engine.Common {
  #region Public Classes
  public abstract class Factory<T> {
    #region Public Methods
    public abstract T Create(List<string> parts);
    #endregion
  }

  #endregion
}
