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

		internal void AddPlayer(Hashtable attributes, Id userId)
		{
			Players.Add(new Player((uint)Players.Count, userId, attributes));
		}

		public Player LocalPlayer { get { return Players[0]; } }
		public bool IsHost { get { return LocalPlayer.IsHost; } }

		public Player GetPlayer(uint playerId) { return Players.Find(p => p.PlayerId == playerId); }
		public Player GetPlayer(Id userId) { return Players.Find(p => p.UserId == userId); }

		public void SetAttributes(Hashtable attributes)
		{
			foreach (DictionaryEntry e in attributes) Attributes[e.Key] = e.Value;
		}

		// Nothing on this machine waits for a game to start or end.
		public void Start() { }
		public void End() { }

		public void LeaveGame(string reason)
		{
			if (_manager.Game == this) _manager.LeaveGame();
		}
	}
}
