// Stand-in for EB's EventEmitter: handlers registered by event name. Nothing in the game emits events, so no handler is ever called or needs keeping.
namespace EB
{
	public class EventEmitter
	{
		public void On(string name, Action cb) { }
		public void On<T>(string name, Action<T> cb) { }
		public void Clear() { }
	}
}
