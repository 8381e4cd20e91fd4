using System.Collections;

// The game server's tournaments: the one running (none while offline) and the match results reported to it.
public class TournamentManager
{
	public class TournamentInfo
	{
		public GameAttributes.GameModeType tournamentType;
		public int ends;
		public int rank;
	}

	public TournamentInfo Active;

	public void Report(Hashtable values, Hashtable matchAttributes, Hashtable playerAttributes)
	{
		EB.Debug.Log("Tournament report: " + EB.JSON.Stringify(values));
	}
}
