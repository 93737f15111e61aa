/*
 * Holds a node's position as child numbers from the root, beginning with 1 for the root, and
 * renders it as the space-separated Key that tree lookups compare.
 */
namespace EvveVex.SmartDeployment.Engine.Common.Collections
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	
	public class NTreePath : List<int>
	{
		public const char KeySeparator = ' ';

		#region ToString

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			for( int i = 0; i < this.Count; i++ )
				{
					builder.Append( this[i] );
					if( i != this.Count - 1 )
						{
							builder.Append( KeySeparator );
						}
				}
			return builder.ToString();
		}

		#endregion

		public NTreePath()
		{
			Add( 1 );
		}
		public NTreePath( NTreePath path ) : base( path )
		{
		}

		private NTreePath( IEnumerable<int> collection ) : base( collection )
		{
		}

		/// <summary>
		/// Hides List.GetRange so the slice stays an NTreePath and its ToString gives key format.
		/// </summary>
		public new NTreePath GetRange( int index, int count )
		{
			return new NTreePath( base.GetRange( index, count ) );
		}
	}
}
