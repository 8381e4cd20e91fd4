// Stand-in for EB's Collections.Stack: a list-backed stack that can also be indexed from the bottom.
using System.Collections;
using System.Collections.Generic;

namespace EB.Collections
{
	public class Stack<T> : IEnumerable<T>
	{
		readonly List<T> _items = new List<T>();

		public int Count { get { return _items.Count; } }
		public T this[int i] { get { return _items[i]; } }

		public void Push(T item)
		{
			_items.Add(item);
		}

		public T Peek()
		{
			return _items[_items.Count - 1];
		}

		public T Pop()
		{
			T item = Peek();
			_items.RemoveAt(_items.Count - 1);
			return item;
		}

		public void RemoveAt(int i)
		{
			_items.RemoveAt(i);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _items.GetEnumerator();
		}
	}
}
