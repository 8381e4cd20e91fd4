// Stand-in for the Messenger broadcaster: a broadcast reaches the listeners added for its name (passed by reference
// so listeners may change them). Only two-argument listeners are ever added; the other broadcasts reach no one.
using System.Collections.Generic;

public static class Messenger
{
	public static void BroadcastToAllListeners(string name)
	{
	}
}

public static class Messenger<T>
{
	public static void BroadcastToAllListeners(string name, ref T arg)
	{
	}
}

public static class Messenger<T, U>
{
	public delegate void Callback(ref T arg1, ref U arg2);
	static Dictionary<string, Callback> _listeners = new Dictionary<string, Callback>();

	public static void AddListener(string name, Callback listener)
	{
		Callback c;
		_listeners.TryGetValue(name, out c);
		_listeners[name] = c + listener;
	}

	public static void RemoveListener(string name, Callback listener)
	{
		Callback c;
		_listeners.TryGetValue(name, out c);
		_listeners[name] = c - listener;
	}

	public static void BroadcastToAllListeners(string name, ref T arg1, ref U arg2)
	{
		Callback c;
		if (_listeners.TryGetValue(name, out c) && c != null) c(ref arg1, ref arg2);
	}
}
