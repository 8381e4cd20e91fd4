// Stand-in for EB's Collections.Queue: first in, first out.
namespace EB.Collections
{
	public class Queue<T> : System.Collections.Generic.Queue<T>
	{
	}
}
