// Stand-in for the Messenger broadcaster: a broadcast reaches the listeners added for its name (none, one or two
// arguments, passed by reference so listeners may change them).
using System;
using System.Collections.Generic;

public static class Messenger
{
	public delegate void Callback();
	static Dictionary<string, Delegate> _listeners = new Dictionary<string, Delegate>();
	public static void AddListener(string name, Callback listener) { Add(_listeners, name, listener); }
	public static void RemoveListener(string name, Callback listener) { Remove(_listeners, name, listener); }

	public static void BroadcastToAllListeners(string name)
	{
		Callback c = Get(_listeners, name) as Callback;
		if (c != null) c();
	}

	internal static void Add(Dictionary<string, Delegate> table, string name, Delegate listener)
	{
		table[name] = Delegate.Combine(Get(table, name), listener);
	}

	internal static void Remove(Dictionary<string, Delegate> table, string name, Delegate listener)
	{
		table[name] = Delegate.Remove(Get(table, name), listener);
	}

	internal static Delegate Get(Dictionary<string, Delegate> table, string name)
	{
		Delegate d;
		table.TryGetValue(name, out d);
		return d;
	}
}

public static class Messenger<T>
{
	public delegate void Callback(ref T arg);
	static Dictionary<string, Delegate> _listeners = new Dictionary<string, Delegate>();
	public static void AddListener(string name, Callback listener) { Messenger.Add(_listeners, name, listener); }
	public static void RemoveListener(string name, Callback listener) { Messenger.Remove(_listeners, name, listener); }

	public static void BroadcastToAllListeners(string name, ref T arg)
	{
		Callback c = Messenger.Get(_listeners, name) as Callback;
		if (c != null) c(ref arg);
	}
}

public static class Messenger<T, U>
{
	public delegate void Callback(ref T arg1, ref U arg2);
	static Dictionary<string, Delegate> _listeners = new Dictionary<string, Delegate>();
	public static void AddListener(string name, Callback listener) { Messenger.Add(_listeners, name, listener); }
	public static void RemoveListener(string name, Callback listener) { Messenger.Remove(_listeners, name, listener); }

	public static void BroadcastToAllListeners(string name, ref T arg1, ref U arg2)
	{
		Callback c = Messenger.Get(_listeners, name) as Callback;
		if (c != null) c(ref arg1, ref arg2);
	}
}
