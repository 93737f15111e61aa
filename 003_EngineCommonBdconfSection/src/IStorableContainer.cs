/*
 * Contract for containers that write themselves to text and read back.
 */
using System.Text;
namespace EvveVex.SmartDeployment.Engine.Common
{
	public interface IStorableContainer 
	{
		void StoreContainer( StringBuilder storage );

		void RestoreContainer( System.IO.StringReader reader );
		
		void Default();
	}
}
