// Test helper: every test starts from a clean engine and server stand-in; Boot starts the game the way the host does and taps the title, which plays the intro and logs in; Node and Make build the children a screen's prefab would carry.
using System;
using System.Reflection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
[assembly: NoExceptionLogged]

// As Unity does, the engine stand-in logs an exception thrown in a message or coroutine and goes on: a test fails when one was logged.
class NoExceptionLoggedAttribute : Xunit.Sdk.BeforeAfterTestAttribute
{
	public override void Before(MethodInfo test)
	{
		// Cleared first, so an exception logged by an earlier test cannot fail this one.
		Engine.Log.Clear();
	}

	public override void After(MethodInfo test)
	{
		// Only lines starting with "Exception" fail every test. Error lines are checked where a
		// test asks for it.
		string e = Engine.Log.Find(l => l.StartsWith("Exception"));
		if (e != null) throw new Exception("The game logged " + e);
	}
}

static class World
{
	public static void Reset()
	{
		Engine.Reset();
		// Empties the loaded category lists so the next boot loads them again. It relies on these
		// private field names and on each field holding an array of lists.
		foreach (FieldInfo loaded in new FieldInfo[] { typeof(CharacterDB).GetField("_categories", BindingFlags.NonPublic | BindingFlags.Static), typeof(InventoryDB).GetField("_metaData", BindingFlags.NonPublic | BindingFlags.Static) })
		{
			foreach (System.Collections.IList category in (System.Collections.IList[])loaded.GetValue(null))
			{
				category.Clear();
			}
		}
		// With the hub instance cleared, the next Start builds a new hub with its own wallet and
		// inventory.
		typeof(EB.Sparx.Hub).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	public static void Boot()
	{
		Reset();
		Start();
	}

	public static void Start()
	{
		Program.Boot();
		// Five frames for the title screen, then sixty for the intro and login the tap sets off.
		Engine.Run(5);
		Program.Tap("StartUI");
		Engine.Run(60);
	}

	public static GameObject Prefab(string name)
	{
		return (GameObject)EB.Assets.Load("UI/" + name);
	}

	// The object at "A/B/C" below root, made where missing, with the components added to it.
	public static GameObject Node(GameObject root, string path, params Type[] comps)
	{
		// Each step finds only a direct child by name. Empty segments are skipped, so an empty
		// path returns root itself.
		foreach (string n in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
		{
			Transform t = root.transform.Find(n);
			if (t == null)
			{
				t = new GameObject(n).transform;
				t.parent = root.transform;
			}
			root = t.gameObject;
		}
		foreach (Type c in comps)
		{
			// Always adds, even when the object already has that component.
			root.AddComponent(c);
		}
		return root;
	}

	// The T on the object at path below root, added if missing.
	public static T Make<T>(GameObject root, string path) where T : Component
	{
		GameObject g = Node(root, path);
		T c = g.GetComponent<T>();
		// Unity's overloaded != treats a destroyed component as missing, so one is added in its
		// place.
		return c != null ? c : g.AddComponent<T>();
	}

	// Taps as the host takes them: each, then 60 frames.
	public static void Tap(params string[] taps)
	{
		// Sixty frames after every tap, so each one has settled before the next.
		foreach (string t in taps)
		{
			Program.Tap(t);
			Engine.Run(60);
		}
	}
}
