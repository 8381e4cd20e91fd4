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
		// Raised when the current game is left, and when one is joined.
		public event System.Action<Game> GameLeft, GameJoined;

		public Game CreateLocalGame(LocalCreateGameParams p)
		{
			Game = new Game(this, p.Attributes, true, false);
			if (p.CampaignAttributes != null) Game.SetAttributes(p.CampaignAttributes);
			Game.AddPlayer(p.PlayerAttributes, Hub.Instance.LoginManager.LocalUser.Id);
			foreach (Hashtable ai in p.AIPlayers) Game.AddPlayer(ai, new Id(0));
			if (GameJoined != null) GameJoined(Game);
			return Game;
		}

		// No other players exist, so no game is found.
		public void FindGame(FindGameParams p) { }

		// No game to join, so one is created with the local player as its host and, with no one else to wait for, started.
		public void FindOrCreateGame(FindOrCreateGameParams p)
		{
			Game = new Game(this, p.ResetAttributes, false, p.SearchAttributes != null && p.SearchAttributes.ContainsKey("private"));
			Game.AddPlayer(p.PlayerAttributes, Hub.Instance.LoginManager.LocalUser.Id);
			EB.Debug.Log("Game created for " + EB.JSON.Stringify(p.SearchAttributes) + ", starting: " + EB.JSON.Stringify(Game.Attributes));
			if (GameJoined != null) GameJoined(Game);
			Game.Start();
		}

		public void LeaveGame()
		{
			Game g = Game;
			if (g == null) return;
			Game = null;
			if (GameLeft != null) GameLeft(g);
		}
	}
}
