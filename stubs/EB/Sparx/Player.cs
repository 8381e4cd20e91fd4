// Stand-in for EB Sparx's Player: one player of a game, with the attributes the game gave it.
using System.Collections;

namespace EB.Sparx
{
	public class Player
	{
		public readonly uint PlayerId;
		public readonly Id UserId;
		public readonly Hashtable Attributes;

		public Player(uint playerId, Id userId, Hashtable attributes)
		{
			PlayerId = playerId;
			UserId = userId;
			Attributes = attributes != null ? attributes : new Hashtable();
		}

		public int Index { get { return (int)PlayerId; } }
		public bool IsHost { get { return PlayerId == 0; } }
	}
}
