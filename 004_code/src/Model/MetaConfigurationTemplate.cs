/*
 * A meta template whose constructor sets the configuration to a new T, which the typed
 * Configuration property casts back.
 */
using EvveVex.SmartDeployment.Engine.Model.Config;

namespace EvveVex.SmartDeployment.Engine.Model
{
	public abstract class MetaConfigurationTemplate<T> : MetaTemplate where T : ConfigurationBase, new()
	{
		public new T Configuration => (T)base.Configuration;

		protected MetaConfigurationTemplate()
		{
			base.Configuration = new T();
		}
	}
}
