// Stand-in for EB Sparx's GameManager: games live on this machine only; no other players exist to be found.
using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
	public class GameManager
	{
		public class FindGameParams
		{
			public Hashtable PlayerAttributes, SearchAttributes;
		}

		public class FindOrCreateGameParams : FindGameParams
		{
			public int MaxPlayers;
			public Hashtable ResetAttributes;
		}

		public class LocalCreateGameParams
		{
			public Hashtable Attributes, PlayerAttributes, CampaignAttributes;
			public readonly List<Hashtable> AIPlayers = new List<Hashtable>();
			public void AddAIPlayer(Hashtable attributes) { AIPlayers.Add(attributes); }
		}

		public Game Game { get; private set; }
		// Raised when the current game starts, ends, or is left, and when a search finds no game.
		public event System.Action<Game> GameStarted, GameEnded, GameLeft;
		public event System.Action<string> JoinFailed;

		public Game CreateLocalGame(LocalCreateGameParams p)
		{
			Game = new Game(this, p.Attributes, true, false);
			if (p.CampaignAttributes != null) Game.SetAttributes(p.CampaignAttributes);
			Game.AddPlayer(p.PlayerAttributes, Hub.Instance.LoginManager.LocalUser.Id);
			foreach (Hashtable ai in p.AIPlayers) Game.AddPlayer(ai, new Id(0));
			return Game;
		}

		public void FindGame(FindGameParams p)
		{
			if (JoinFailed != null) JoinFailed("no game found");
		}

		// No game to join, so one is created with the local player as its host and started.
		public void FindOrCreateGame(FindOrCreateGameParams p)
		{
			Game = new Game(this, p.ResetAttributes, false, p.SearchAttributes != null && p.SearchAttributes.ContainsKey("private"));
			Game.AddPlayer(p.PlayerAttributes, Hub.Instance.LoginManager.LocalUser.Id);
			Game.Start();
		}

		public void LeaveGame()
		{
			Game g = Game;
			if (g == null) return;
			Game = null;
			if (GameLeft != null) GameLeft(g);
		}

		internal void Started(Game g) { if (GameStarted != null) GameStarted(g); }
		internal void Ended(Game g) { if (GameEnded != null) GameEnded(g); }
	}
}
