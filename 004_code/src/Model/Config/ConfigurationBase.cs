using EvveVex.SmartDeployment.Engine.Common;
using System;
using System.IO;
using System.Text;

namespace EvveVex.SmartDeployment.Engine.Model.Config
{
    /// <summary>
    /// Base of a template's engine configuration: a storable container.
    /// </summary>
    public abstract class ConfigurationBase : StorableContainer
    {
        /// <summary>
        /// Creates a copy of this configuration, by storing it and restoring the text into a new instance.
        /// </summary>
        /// <returns>The copy</returns>
        public ConfigurationBase Clone()
        {
            var clone = (ConfigurationBase)Activator.CreateInstance(GetType());
            var storage = new StringBuilder();
            StoreContainer(storage);
            using (var reader = new StringReader(storage.ToString()))
            {
                clone.RestoreContainer(reader);
            }
            return clone;
        }
    }
}
