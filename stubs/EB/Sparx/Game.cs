// Stand-in for EB Sparx's Game: a game's attributes and players; the local player is player 0 and hosts it.
using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
	public class Game
	{
		public class NetworkInfo
		{
			public bool IsLocal;
		}

		readonly GameManager _manager;
		public readonly Hashtable Attributes;
		public readonly List<Player> Players = new List<Player>();
		public readonly NetworkInfo Network = new NetworkInfo();
		public readonly bool IsPrivate;

		internal Game(GameManager manager, Hashtable attributes, bool local, bool isPrivate)
		{
			_manager = manager;
			Attributes = attributes != null ? new Hashtable(attributes) : new Hashtable();
			Network.IsLocal = local;
			IsPrivate = isPrivate;
		}

		// A player's attributes come back as the server carries them, as JSON: numbers are doubles, an enum its number.
		internal void AddPlayer(Hashtable attributes, Id userId)
		{
			Hashtable carried = new Hashtable();
			if (attributes != null) foreach (DictionaryEntry e in attributes) carried[e.Key] = e.Value is System.Enum ? System.Convert.ToInt32(e.Value) : e.Value;
			Players.Add(new Player((uint)Players.Count, userId, (Hashtable)JSON.Parse(JSON.Stringify(carried))));
		}

		public Player LocalPlayer { get { return Players[0]; } }
		public bool IsHost { get { return LocalPlayer.IsHost; } }

		public Player GetPlayer(uint playerId) { return Players.Find(p => p.PlayerId == playerId); }
		public Player GetPlayer(Id userId) { return Players.Find(p => p.UserId == userId); }

		public void SetAttributes(Hashtable attributes)
		{
			foreach (DictionaryEntry e in attributes) Attributes[e.Key] = e.Value;
		}

		// The game's level loads by name; once it has, its objects hear that the network game's level is loaded.
		public void Start()
		{
			UnityEngine.Application.LoadLevel(Attributes["Level"] as string);
			Coroutines.NextFrame(delegate { UnityEngine.Application.Send("OnNetworkLoadedLevel", null); });
		}

		// Nothing on this machine waits for a game to end.
		public void End() { }

		public void LeaveGame(string reason)
		{
			if (_manager.Game == this) _manager.LeaveGame();
		}
	}
}
