// Stand-in for the analytics plugin: events are accepted and sent nowhere.
using System.Collections;

public static class Telemetry
{
	public static void Event(string name, int count, Hashtable data = null)
	{
	}

	public static void Flush()
	{
	}
}
