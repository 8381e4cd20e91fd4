// Test helper: every test starts from a clean engine and server stand-in; Boot starts the game the way the host does.
using System.Reflection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class World
{
	public static void Reset()
	{
		Engine.Reset();
		typeof(EB.Sparx.Hub).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	public static void Boot()
	{
		Reset();
		Program.Boot();
		Engine.Run(5);
	}
}
