using System;
using System.Linq;

namespace TileEngine.Helpers
{
	/// <summary>
	/// Standard Unity is an old version of Mono that has outdated .NET collections. Therefore we need to provide
	/// our own implementation of some collections we want to use.
	/// </summary>
    public class TELinkedList<T>
	{
		/// <summary>
		/// Null when the list is empty; First and Last are both null or both set.
		/// </summary>
		public TENode First;
		public TENode Last;
		public int Count { get { return count; } }

		private int count;

		public TELinkedList()
		{}

	    /// <summary>
	    /// Nodes are exposed so callers can remove in constant time without searching.
	    /// </summary>
	    public class TENode
	    {
	        public TENode Next;
	        public TENode Previous;
	        public T Value;
	    }

	    /// <summary>
	    /// Setter for the count variable
	    /// </summary>
	    private void setCount(int c)
	    {
	        count = c;
	    }

	    /// <summary>
        /// Add a value to the end of the list
        /// </summary>
        /// <param name="value"></param>
        public void AddLast(T value)
        {
            // Wraps the value in a fresh node, so the same value may appear more than once.
            TENode node = new TENode
                             {
                                 Value = value
                             };
	        AddLast(node);
        }

		/// <summary>
		/// Add a node to the end of the list
		/// </summary>
		/// <param name="node"></param>
		public void AddLast(TENode node)
		{
			if (Last != null)
			{
				Last.Next = node;
			}

			// Previous becomes null when the list was empty, making the node both first and last.
			// A node added back after a Remove drops the Next link it kept.
			node.Previous = Last;
			node.Next = null;
			Last = node;

			if (First == null)
			{
				First = node;
			}
			setCount(Count+1);
		}

		/// <summary>
		/// Remove a node from the list
		/// </summary>
		/// <param name="node"></param>
		public void Remove(TENode node)
		{
			if (First == node)
			{
				First = node.Next;
			}

			if (Last == node)
			{
				Last = node.Previous;
			}

			if (node.Previous != null)
			{
				node.Previous.Next = node.Next;
			}

			if (node.Next != null)
			{
				node.Next.Previous = node.Previous;
			}
			// The removed node keeps its Next and Previous links.
			setCount(Count-1);
		}
		
        /// <summary>
        /// Empty the linked list
        /// </summary>
		public void Clear()
		{
			// Nodes are not unlinked, so any node still held keeps its old neighbours.
			First = null;
			Last = null;
			setCount(0);
		}

        /// <summary>
        /// Concatenate another list to this list
        /// </summary>
        /// <param name="otherList"></param>
        internal void Concatenate(TELinkedList<T> otherList)
        {
            if(otherList.First == null)
            {
                return;
            }

            if (Last != null)
            {
                Last.Next = otherList.First;
            }

            otherList.First.Previous = Last;
            Last = otherList.Last;

            if (First == null)
            {
                First = otherList.First;
            }
            setCount(Count + otherList.Count);
        }

	}
}
