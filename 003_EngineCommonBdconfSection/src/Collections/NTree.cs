/*
 * Holds an ordered tree of StorableItem data in which each node keeps its parent, a linked list of
 * children, and a numeric path of child indices. Nodes are created only through the AddChild
 * methods, which set the parent and extend the parent's path. Key is that path as text, and the
 * comparison operators order nodes by it. Lookups, First/Last and Next/Previous walk a fresh
 * pre-order list of the called node and its descendants. StoreContainer writes that order as
 * tab-indented lines, and RestoreContainer rebuilds the tree from indentation depth.
 */
namespace EvveVex.SmartDeployment.Engine.Common.Collections
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	public class NTree<T> : IStorableContainer
		where T : StorableItem, new()
	{
		#region Fields

		public readonly NTreePath Path = new NTreePath();
		public const string Caret = "^";
		public readonly LinkedList<NTree<T>> Children = new LinkedList<NTree<T>>();

		#endregion

		#region Properties

		public string Key 
		{ 
			get 
			{
				return Path.ToString();
			}
		}

		public int Depth 
		{
			get
			{
				// A node whose path holds one index has depth 0; storeNode writes this many tabs.
				return Path.Count - 1;
			}
		}

		public string Name { get; set; }

		public string NameKey 
		{
			get
			{
				// The root returns its own name, but the loop below stops before reaching the
				// root, so the root's name never appears in a descendant's NameKey.
				if( IsRoot )
				{
					return Name;
				}
				List<string> key = new List<string>();
				NTree<T> n = this;
				// Example: root, child a, grandchild b gives "a^b" for b; a null name adds an
				// empty segment.
				do
					{
						key.Insert( 0, n.Name ?? string.Empty );
						n = n.Parent;
					} while( !n.IsRoot );
				return string.Join( Caret, key );
			}
		}

		public NTree<T> Root
		{
			get
			{
				NTree<T> result = this;
				for( ; !result.IsRoot; result = result.Parent );
				return result;
			}
		}
		
		public T Data { get; set; }
		public NTree<T> Parent { get; private set; }

		public bool IsRoot
		{
			get
			{
				return Parent == null;
			}
		}


		#endregion

		#region ToString

		public override string ToString()
		{
			return this.NameKey;
		}

		#endregion

		#region Constructors

		public NTree()
		{
		}

		public NTree( T data )
		{
			this.Data = data;
		}

		private NTree( T data, NTree<T> parent )
		{
			this.Data = data;
			this.Parent = parent;
			// The new index is the parent's child count before insertion plus one, whatever
			// position the child takes in Children; a parent with two children gives the next one
			// 3.
			this.Path = new NTreePath( parent.Path );
			this.Path.Add( parent.Children.Count + 1 );
		}

		#endregion

		#region Add

		public virtual NTree<T> AddChild( T data )
		{
			NTree<T> child = new NTree<T>( data, this );
			this.Children.AddLast( child );
			return child;
		}

		public virtual NTree<T> AddChildLast( T data )
		{
			NTree<T> child = new NTree<T>( data, this );
			this.Children.AddLast( child );
			return child;
		}

		public virtual NTree<T> AddChildFirst( T data )
		{
			NTree<T> child = new NTree<T>( data, this );
			this.Children.AddFirst( child );
			return child;
		}

		public virtual NTree<T> AddChildAfter( NTree<T> after, T data )
		{
			// NTree does not override Equals, so `after` must be this very node among the
			// children, or ArgumentException is thrown.
			LinkedListNode<NTree<T>> node = this.Children.Find( after );
			if( node == null )
				throw new ArgumentException( null, "after" );
			NTree<T> child = new NTree<T>( data, this );
			this.Children.AddAfter( node, child );
			return child;
		}

		public virtual NTree<T> AddChildBefore( NTree<T> before, T data )
		{
			LinkedListNode<NTree<T>> node = this.Children.Find( before );
			if( node == null )
				throw new ArgumentException( null, "before" );
			NTree<T> child = new NTree<T>( data, this );
			this.Children.AddBefore( node, child );
			return child;
		}

		public void AddChildren( IEnumerable<T> children )
		{
			foreach( var item in children )
				AddChild( item );
		}

		#endregion

		#region Get
		public NTree<T> GetChild( int i )
		{
			// Indices are 1-based because i is decremented before each test: i = 1 returns the
			// first child, and zero, negative or too-large values return null.
			foreach( NTree<T> child in this.Children )
				if( --i == 0 )
					return child;
			return null;
		}
		#endregion

		#region Traverse
		
		public delegate void TreeVisitor( NTree<T> node );	
		public void Traverse( TreeVisitor visitor )
		{
			visitor( this );
			foreach( NTree<T> kid in this.Children )
				kid.Traverse( visitor );
		}

		#endregion

		public IEnumerable<NTree<T>> AllNodes
		{
			get
			{
				// Builds a new pre-order list on every access, matching Traverse's order, so
				// repeated reads repeat the whole walk.
				List<NTree<T>> all = new List<NTree<T>>() { this };

				foreach( NTree<T> child in Children )
				{
					all.AddRange( child.AllNodes );
				}

				return all;
			}
		}

		private static readonly Predicate<NTree<T>> _alwaysTrue = node => true;

		private NTree<T> _neighbour( NTree<T> node, Func<LinkedListNode<NTree<T>>, LinkedListNode<NTree<T>>> func, Predicate<NTree<T>> filter )
		{
			if( node == null )
				return null;
			filter = filter ?? _alwaysTrue;

			// Rejected nodes are skipped. If node is not in the filtered list or has no neighbour
			// that way, node itself is returned, not null.
			var all = new LinkedList<NTree<T>>( AllNodes.Where( n => filter( n ) ) );
			var found = all.Find( node );
			var neighbour = found == null ? null : func( found );
			
			return neighbour?.Value ?? node;
		}


		public NTree<T> Next( NTree<T> node, Predicate<NTree<T>> filter = null )
		{
			return _neighbour( node, n => n.Next, filter );
		}

		public NTree<T> Previous( NTree<T> node, Predicate<NTree<T>> filter = null )
		{
			return _neighbour( node, n => n.Previous, filter );			
		}

		public NTree<T> First( Predicate<NTree<T>> filter = null )
		{
			filter = filter ?? _alwaysTrue;
			// Enumerable.First and Last throw InvalidOperationException when no node matches.
			return AllNodes.First( node => filter( node ) );
		}

		public NTree<T> Last( Predicate<NTree<T>> filter = null )
		{
			filter = filter ?? _alwaysTrue;
			return AllNodes.Last( node => filter( node ) );
		}

		public NTree<T> TryFindByKey( string key )
		{
			return AllNodes.FirstOrDefault( node => node.Key == key );
		}

		public NTree<T> FindByKey( string key )
		{
			NTree<T> result = TryFindByKey( key );
			if( result == null )
			{
				throw new InvalidOperationException( string.Format( "NTree.FindByKey: {0} not found", key ) );
			}
			return result;
		}

		public NTree<T> TryFindByNameKey( string nameKey )
		{
			// "^a^b" and "a^b" find the same node; an empty nameKey fails here on indexing.
			if( nameKey[0] == '^' )
			{
				nameKey = nameKey.Remove( 0, 1 );
			}
			return AllNodes.FirstOrDefault( node => node.NameKey == nameKey );
		}

		public NTree<T> FindByNameKey( string nameKey )
		{
			NTree<T> result = TryFindByNameKey( nameKey );
			if( result == null )
			{
				throw new InvalidOperationException( string.Format( "NTree.FindByNameKey: {0} not found", nameKey ) );
			}
			return result;
		}

		public NTree<T> this[ string nameKey ] { get { return FindByNameKey( nameKey ); } }

		public List<NTree<T>> PreviousUntil( NTree<T> node, Predicate<NTree<T>> predicate )
		{
			// The start node is never tested against predicate. The first earlier node it accepts
			// is left out: with pre-order A, B, C, D and a predicate matching B, starting at D
			// returns [C, D].
			List<NTree<T>> nodes = new List<NTree<T>>();

			NTree<T> currentNode = node;
			do
				{
					nodes.Insert( 0, currentNode );
					NTree<T> previousNode = Previous( currentNode );
					// Previous returns its argument at the start of the order, ending the walk
					// with the first node included.
					if( object.ReferenceEquals( previousNode, currentNode ) )
					{
						break;
					}
					currentNode = previousNode;
				} while( !predicate( currentNode ) );

			return nodes;
		}


		private static int compare( NTree<T> x, NTree<T> y )
		{
			// With an equal common prefix, the shorter path sorts first: [1,2] < [1,2,1], ancestor
			// before descendant, and [1,3] > [1,2,5].
			int result = x.Path.Zip( y.Path, ( a, b ) => a.CompareTo( b ) ).FirstOrDefault( c => c != 0 );
			return result != 0 ? result : x.Path.Count.CompareTo( y.Path.Count );
		}

		public static bool operator <( NTree<T> x, NTree<T> y )
		{
			return compare( x, y ) < 0;
		}

		public static bool operator >( NTree<T> x, NTree<T> y )
		{
			return compare( x, y ) > 0;
		}

		public static bool operator <=( NTree<T> x, NTree<T> y )
		{
			return compare( x, y ) <= 0;
		}

		public static bool operator >=( NTree<T> x, NTree<T> y )
		{
			return compare( x, y ) >= 0;
		}

		#region IStorableContainer

		private void storeNode( System.Text.StringBuilder storage, NTree<T> node )
		{
			storage.Append( new string( '\t', node.Depth ) );
			node.Data.Store( storage );
			storage.AppendLine();
		}

		public void StoreContainer( StringBuilder storage )
		{
			Traverse( ( node ) => { storeNode( storage, node ); } );
			// The end marker is what stops RestoreContainer's read loop.
			Parser.StoreEnd( storage );
		}

		private T newData( List<string> parts )
		{
			T data = new T();
			// A blank item that implements IHasFactory<T> lets its factory build the real item
			// from the parts; otherwise the blank item is used.
			IHasFactory<T> h = data as IHasFactory<T>;
			return h == null ? data : h.GetFactory().Create(parts);			
		}

		public void RestoreContainer( System.IO.StringReader reader )
		{
			bool commentsStarted = false;
			int initialCommentsDepth = 0;
			NTree<T> node = this;
			string line;
			while( ! Parser.IsEnd( line = reader.ReadLine() ) )
			{
				int depth = Parser.GetDepth( line );

				// Only the first comment in a run sets the depth. Deeper lines after it are
				// skipped as well, so commenting out a line also drops its indented children,
				// until a restored line clears the flag.
				if( Parser.IsCommented( line ) )
				{
					if( ! commentsStarted )
					{
						commentsStarted = true;
						initialCommentsDepth = depth;
					}
					continue;
				}

				if( commentsStarted && depth > initialCommentsDepth )
					continue;

				List<string> parts = Parser.GetParts( line );
				string name = parts[ 0 ];
				T data = newData( parts );
				data.restore( parts );

				// A depth-0 line is expected first, while node is still this, so its data and name
				// go to this node.
				if( depth == 0 )
				{
					this.Data = data;
				}
				else
				{				
					// The parent key is the previous node's path cut to depth elements, so a line
					// may be at most one level deeper than the one before; one level deeper
					// attaches under that previous node.
					NTree<T> parent = FindByKey( node.Path.GetRange( 0, depth ).ToString() );
					// A same-named child is reused and keeps its current Data, so restoring into a
					// populated tree merges by name instead of duplicating.
					node = parent.Children.FirstOrDefault( n => n.Name == name );
					if( node == null )
						node = parent.AddChild( data );
				}

				commentsStarted = false;
				node.Name = name;
			}
		}

		public void Default()
		{
		}
		#endregion
	}
}
