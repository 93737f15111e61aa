/*
 * Lets a stored type supply the Factory<T> that builds its instances.
 */
namespace EvveVex.SmartDeployment.Engine.Common
{
	public interface IHasFactory<T>
	{
		Factory<T> GetFactory();
	}
}
