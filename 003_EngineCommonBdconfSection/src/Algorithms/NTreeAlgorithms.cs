/*
 * Relates NTree nodes by their Key strings alone. A key is the space-separated path of child
 * numbers from the root, so ancestry is a prefix test that must end on a separator.
 * LowestCommonAncestor finds the shared prefix and looks it up from the first node's root.
 * FindLargestGroups uses it with IsAncestorAndDescendant to split nodes by the ancestor's child
 * they lie under.
 */
using EvveVex.SmartDeployment.Engine.Common.Collections;

namespace EvveVex.SmartDeployment.Engine.Common.Algorithms
{
	using System.Linq;
	using System.Text;
	using System.Collections.Generic;

	public static class NTreeAlgorithms
	{
		public static NTree<T> LowestCommonAncestor<T>( NTree<T> node1, NTree<T> node2 ) where T : StorableItem, new()
		{
			StringBuilder key = new StringBuilder();
			int i = 0;
			do
			{
				if( node1.Key[i] != node2.Key[i] )
					break;
				key.Append( node1.Key[i] );
				++i;
			} while( i < node1.Key.Length && i < node2.Key.Length );

			string common = key.ToString();
			// The shared prefix may end inside a number. For "1 12" and "1 13" the prefix is "1 1"
			// and i=3 is not a separator, so it is cut back to the last separator, giving "1". For
			// "1 2" and "1 2 5", i=3 ends the first key and the second key has a separator there,
			// so "1 2" stands.
			bool atBoundary = ( i == node1.Key.Length || node1.Key[i] == NTreePath.KeySeparator )
				&& ( i == node2.Key.Length || node2.Key[i] == NTreePath.KeySeparator );
			if( !atBoundary )
				common = common.Substring( 0, System.Math.Max( 0, common.LastIndexOf( NTreePath.KeySeparator ) ) );

			return node1.Root.FindByKey( common.TrimEnd( NTreePath.KeySeparator ) );
		}

		public static NTree<T> LowestCommonAncestor<T>( IEnumerable<NTree<T>> nodes ) where T : StorableItem, new()
		{
			return nodes.Aggregate( ( node1, node2 ) => LowestCommonAncestor( node1, node2 ) );
		}

		public static bool IsAncestorAndDescendant<T>( NTree<T> node1, NTree<T> node2 ) where T : StorableItem, new()
		{
			// Also true when both keys are equal. The separator check keeps "1 2" from counting as
			// an ancestor of "1 23".
			return node1.Key.Length <= node2.Key.Length && 
				node2.Key.Substring( 0, node1.Key.Length ) == node1.Key &&
				( node2.Key.Length == node1.Key.Length || node2.Key[ node1.Key.Length ] == NTreePath.KeySeparator );
		}


		public static List<List<NTree<T>>> FindLargestGroups<T>( List<NTree<T>> nodes ) where T : StorableItem, new()
		{
			List<List<NTree<T>>> groups = new List<List<NTree<T>>>();

			if( nodes.Count == 0 )
			{
				return groups;
			}

			if( nodes.Count == 1 )
			{
				groups.Add( new List<NTree<T>>( nodes ) );
				return groups;
			}

			var lca = LowestCommonAncestor( nodes );
			// If any node is the ancestor itself or sits directly under it, the nodes cannot be
			// split and come back as one group.
			if( nodes.Any( node => node.Parent == lca || node == lca ) )
			{
				groups.Add( new List<NTree<T>>( nodes ) );
				return groups;
			}

			// There is one group per child of the ancestor, in Children order, and empty groups
			// are included.
			foreach( NTree<T> lcaChild in lca.Children )
			{
				List<NTree<T>> group = new List<NTree<T>>();
				foreach( NTree<T> node in nodes )
				{
					if( IsAncestorAndDescendant( lcaChild, node ) )
					{
						group.Add( node );
					}
				}
				groups.Add( group );
			}

			if( nodes.Count != groups.Sum( group => group.Count ) )
			{
				throw new System.Exception( "FindLargestGroups" );
			}

			return groups;
		}
	}
}
