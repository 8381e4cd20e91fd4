// Stand-in for EB's Collections.Stack: a list-backed stack, indexed and enumerated from the bottom.
using System.Collections.Generic;

namespace EB.Collections
{
	public class Stack<T> : List<T>
	{
		public void Push(T item)
		{
			Add(item);
		}

		public T Peek()
		{
			return this[Count - 1];
		}

		public T Pop()
		{
			T item = Peek();
			RemoveAt(Count - 1);
			return item;
		}
	}
}
