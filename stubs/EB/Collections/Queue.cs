// Stand-in for EB's Collections.Queue: first in, first out.
using System.Collections.Generic;

namespace EB.Collections
{
	public class Queue<T>
	{
		readonly LinkedList<T> _items = new LinkedList<T>();

		public int Count { get { return _items.Count; } }

		public void Enqueue(T item)
		{
			_items.AddLast(item);
		}

		public T Dequeue()
		{
			T item = _items.First.Value;
			_items.RemoveFirst();
			return item;
		}

		public void Clear()
		{
			_items.Clear();
		}
	}
}
