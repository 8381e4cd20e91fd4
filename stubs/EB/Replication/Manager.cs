// Stand-in for EB Replication's Manager: a local, single-machine game; this machine hosts and owns everything, RPCs are delivered here.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace EB.Replication
{
	public static class Manager
	{
		static readonly List<object> _rpcTargets = new List<object>();
		static uint? _instantiator;
		internal static uint views;

		static Sparx.Game Game { get { return Sparx.Hub.Instance.GameManager.Game; } }

		public static List<Sparx.Player> Players { get { return Game != null ? Game.Players : new List<Sparx.Player>(); } }
		public static Sparx.Player LocalPlayer { get { return Game != null ? Game.LocalPlayer : null; } }
		public static uint LocalPlayerId { get { return LocalPlayer != null ? LocalPlayer.PlayerId : 0; } }
		public static int LocalPlayerIndex { get { return LocalPlayer != null ? LocalPlayer.Index : 0; } }
		public static bool IsHost { get { return true; } }
		public static bool IsLocalGame { get { return Game == null || Game.Network.IsLocal; } }
		// The player whose object is being made (the local player outside Instantiate/InstantiateAs).
		internal static uint Instantiator { get { return _instantiator ?? LocalPlayerId; } }

		// No other machine has to find prefabs and resources by name.
		public static void RegisterPrefab(Object prefab) { }
		public static void RegisterResource(string path) { }
		public static void RegisterResourceFolder(string path) { }

		public static void RegisterRPCs(object target) { _rpcTargets.Add(target); }

		public static void RPC(string method, RPCMode mode, params object[] args)
		{
			if (mode == RPCMode.Others) return;
			_rpcTargets.RemoveAll(t => t is Object && (Object)t == null);
			foreach (object t in _rpcTargets.ToArray()) Call(t, method, args);
		}

		// Calls the named [RPC] method on target, logging what it throws as Unity does for RPCs.
		internal static void Call(object target, string method, object[] args)
		{
			for (System.Type t = target.GetType(); t != null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == method && m.GetParameters().Length == args.Length && m.IsDefined(typeof(RPC), true))
					{
						try { m.Invoke(target, args); }
						catch (TargetInvocationException e) { UnityEngine.Debug.LogException(e.InnerException); }
						return;
					}
		}

		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation) { return InstantiateAs(LocalPlayerId, prefab, position, rotation); }

		public static Object InstantiateAs(uint playerId, Object prefab, Vector3 position, Quaternion rotation)
		{
			uint? outer = _instantiator;
			_instantiator = playerId;
			try { return Object.Instantiate(prefab, position, rotation); }
			finally { _instantiator = outer; }
		}

		public static void Destroy(Object o) { Object.Destroy(o); }

		// This machine already owns the scene.
		public static void TransferSceneOwnership() { }
	}
}
