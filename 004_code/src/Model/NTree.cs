using EvveVex.SmartDeployment.Engine.Common.Collections;

namespace EvveVex.SmartDeployment.Engine.Model
{
	/// <summary>
	/// Extensions that give each new node the same Name as its operation.
	/// </summary>
	public static class NTree
	{
		/// <summary>
		/// Adds child node, also assigning a name to a node that is the same to Operation.Name
		/// </summary>
		public static NTree<T> AddChildOperation<T>(this NTree<T> parent, T operation) where T : Operation, new()
		{
			var child = parent.AddChild(operation);
			child.Name = operation.Name;
			return child;
		}

		/// <summary>
		/// Adds child node, also assigning a name to a node that is the same to Operation.Name
		/// </summary>
		public static NTree<T> AddChildOperationBefore<T>(this NTree<T> parent, NTree<T> before, T operation) where T : Operation, new()
		{
			// Same naming rule as AddChildOperation; placement relative to before comes from
			// AddChildBefore.
			var child = parent.AddChildBefore(before, operation);
			child.Name = operation.Name;
			return child;
		}

		/// <summary>
		/// Adds child node, also assigning a name to a node that is the same to Operation.Name
		/// </summary>
		public static NTree<T> AddChildOperationAfter<T>(this NTree<T> parent, NTree<T> after, T operation) where T : Operation, new()
		{
			// Same naming rule; placement comes from AddChildAfter.
			var child = parent.AddChildAfter(after, operation);
			child.Name = operation.Name;
			return child;
		}
	}
}
