/*
 * Keeps the player's lifetime stats as a float array indexed by the Stat enum, reachable through
 * the static Instance set in Awake. It saves them through the Sparx SaveLoadManager under the key
 * "stats". IncrementStat counts a change only in particular situations, and each counted change
 * pushes achievement progress and leaderboard scores. Saving is deferred: SetStat and ResetStat
 * only raise a flag, and LateUpdate issues at most one save per frame. Load first zeroes every
 * stat, then fills in those whose saved names and numeric values match.
 */
using UnityEngine;
using System.Collections;
using System;
using  EB.Sparx;

public class StatManager : MonoBehaviour, ISaveLoadInterface
{
	/// <summary>
	/// The numeric values double as array indices: Count sizes the array, and None lies outside it.
	/// </summary>
	public enum Stat
	{
		Wins = 0,
		GamesPlayed = 1,
		Kills = 2,
		Deaths = 3,
		TotalRivets = 4,
		PromoGamesPlayed = 5,
		PromosDisplayed = 6,
		Points = 7,
		Suicides = 8,
		Upgrades = 9,
		Count,
		None = -1
	};



	private static StatManager _instance = null;
	public static StatManager Instance
	{
		get { return _instance; }
	}

	private float[] _stats;
	private bool _saving = false;
	private bool _saveRequired = false;

    public void Awake()
    {
		_instance = this;

		_stats = new float[(int)Stat.Count];
		_saving = false;
	}

	void Start()
    {
		Hub.Instance.SaveLoadManager.Register(this);
	}

    /// <summary>
    /// None and Count return 0 instead of indexing; any other value must lie in 0..Count-1.
    /// </summary>
    public float GetStat(int type)
    {
        switch (type)
        {
            case (int)Stat.None:
            case (int)Stat.Count:
                return 0f;
        }

        return _stats[type];
    }

    public void IncrementStat(Stat stat, float incVal = 1f)
	{
		bool shouldIncrement = false;

		EB.Sparx.Game game = EB.Sparx.Hub.Instance.GameManager.Game;

		if (game != null)
		{
			// Promo stats count when the game's Championship attribute equals kOn, compared
			// through the string forms of the enum values.
			bool inChampionshipMode = (game.Attributes[GameAttributes.AttributeType.Championship.ToString()].Equals(GameAttributes.ChampionshipType.kOn.ToString()) && ((stat == Stat.PromoGamesPlayed) || (stat == Stat.PromosDisplayed)));
			// Any stat counts in an online multiplayer game, meaning a Mode of MP that is neither
			// local nor private.
			bool inLiveMPMode = ((game.Attributes[GameAttributes.AttributeType.Mode.ToString()].Equals(GameAttributes.ModeType.MP.ToString())) && (!EB.Replication.Manager.IsLocalGame && !game.IsPrivate));
			if (inChampionshipMode == true || inLiveMPMode == true)
			{
				shouldIncrement = true;
			}
		}
		else if (stat == Stat.Upgrades)
		{
			// With no game running, only Upgrades is counted; every other stat is dropped.
			shouldIncrement = true;
		}

		if (shouldIncrement == true)
		{
			int intStat = (int)(stat);
			float currVal = GetStat(intStat);
			// SetStat flags a save. The achievement and leaderboard updates that follow read the
			// new value back through GetStat.
			SetStat(intStat, currVal + incVal);
			
			UpdateStatAchievementProgress(stat);
			UpdateStatLeaderboards(stat);
		}
    }

	void UpdateStatLeaderboards(Stat stat)
	{
		// Scores are rounded up to whole numbers and sent with UpdateType.Set, so each call
		// reports the running total rather than a delta; for example, 4.2 is sent as 5.
		int ceilVal = Mathf.CeilToInt(GetStat((int)stat));
		switch(stat)
		{
				case Stat.Wins:
					EB.Sparx.Hub.Instance.LeaderboardManager.ReportScore(10, string.Empty, LeaderboardManager.UpdateType.Set, ceilVal);
					UpdateWinLossRatio();
				break;
				
				case Stat.GamesPlayed:
					EB.Sparx.Hub.Instance.LeaderboardManager.ReportScore(13, string.Empty, LeaderboardManager.UpdateType.Set, ceilVal);
    				UpdateWinLossRatio();
				break;

				case Stat.Kills:
					EB.Sparx.Hub.Instance.LeaderboardManager.ReportScore(7, string.Empty, LeaderboardManager.UpdateType.Set, ceilVal);
				break;

				case Stat.Points:
					EB.Sparx.Hub.Instance.LeaderboardManager.ReportScore(8, string.Empty, LeaderboardManager.UpdateType.Set, ceilVal);
				break;
				
				case Stat.Suicides:
					EB.Sparx.Hub.Instance.LeaderboardManager.ReportScore(9, string.Empty, LeaderboardManager.UpdateType.Set, ceilVal);
				break;

				case Stat.Upgrades:
					EB.Sparx.Hub.Instance.LeaderboardManager.ReportScore(12, string.Empty, LeaderboardManager.UpdateType.Set, ceilVal);
				break;

                default:
                break;
		}
	}

	private void UpdateWinLossRatio()
	{
		float wins = GetStat((int)Stat.Wins);
		float games = GetStat((int)Stat.GamesPlayed);
		// The rate is a percentage, rounded up: 3 wins in 7 games gives 100 × 3 / 7 = 42.86,
		// reported as 43. It is recomputed whenever Wins or GamesPlayed changes.
		int winLossRatio = Mathf.CeilToInt(100f * ((wins)/(games)));
		EB.Sparx.Hub.Instance.LeaderboardManager.ReportScore(11, string.Empty, LeaderboardManager.UpdateType.Set, winLossRatio);
	}
	
	void UpdateStatAchievementProgress(Stat stat)
	{
		int  intStat = (int)(stat);
		float newVal = GetStat(intStat);
		
		switch (stat)
		{
				// Each multiplier scales the count to a percentage: 10 games give PLAY_1 100,
				// PLAY_4 reaches 100 at 100 games and PLAY_5 at 250.
				case Stat.GamesPlayed:
                {
					double eventPercentComplete = ((newVal) * 10f);
					EB.Sparx.Hub.Instance.GameCenterManager.ReportProgress("PLAY_1", eventPercentComplete);
					double eventPercentComplete2 = ((newVal) * 4f);
					EB.Sparx.Hub.Instance.GameCenterManager.ReportProgress("PLAY_2", eventPercentComplete2);
				    double eventPercentComplete3 = ((newVal) * 2f);
					EB.Sparx.Hub.Instance.GameCenterManager.ReportProgress("PLAY_3", eventPercentComplete3);
					double eventPercentComplete4 = ((newVal));
					EB.Sparx.Hub.Instance.GameCenterManager.ReportProgress("PLAY_4", eventPercentComplete4);
					double eventPercentComplete5 = ((newVal) / 250f) * 100f;
					EB.Sparx.Hub.Instance.GameCenterManager.ReportProgress("PLAY_5", eventPercentComplete5);
                }
				break;
				
				// WIN_1 reaches 100 after one win, WIN_2 after 10 and WIN_5 after 100.
				case Stat.Wins:
                {
					double eventPercentComplete1 = ((newVal) * 100f);
					EB.Sparx.Hub.Instance.GameCenterManager.ReportProgress("WIN_1", eventPercentComplete1);
					double eventPercentComplete2 = ((newVal) * 10f);
					EB.Sparx.Hub.Instance.GameCenterManager.ReportProgress("WIN_2", eventPercentComplete2);
				    double eventPercentComplete3 = ((newVal) * 4f);
					EB.Sparx.Hub.Instance.GameCenterManager.ReportProgress("WIN_3", eventPercentComplete3);
					double eventPercentComplete4 = ((newVal) * 2f);
					EB.Sparx.Hub.Instance.GameCenterManager.ReportProgress("WIN_4", eventPercentComplete4);
					double eventPercentComplete5 = ((newVal));
					EB.Sparx.Hub.Instance.GameCenterManager.ReportProgress("WIN_5", eventPercentComplete5);
                }
				break;
				// KILL_1 reaches 100 at 25 kills, KILL_3 at 100 and KILL_4 at 500.
				case Stat.Kills:
                {
					double eventPercentComplete1 = ((newVal) * 4f);
					EB.Sparx.Hub.Instance.GameCenterManager.ReportProgress("KILL_1", eventPercentComplete1);
					double eventPercentComplete2 = ((newVal) * 2f);
					EB.Sparx.Hub.Instance.GameCenterManager.ReportProgress("KILL_2", eventPercentComplete2);
				    double eventPercentComplete3 = ((newVal));
					EB.Sparx.Hub.Instance.GameCenterManager.ReportProgress("KILL_3", eventPercentComplete3);
					double eventPercentComplete4 = ((newVal) / 5f);
					EB.Sparx.Hub.Instance.GameCenterManager.ReportProgress("KILL_4", eventPercentComplete4);
                }
				break;
		}
	}

    /// <summary>
    /// Writes without a range check and schedules a save for the next LateUpdate.
    /// </summary>
    public void SetStat(int type, float val)
    {
        Debug.Log("STAT IS SET TO "+val);
        _stats[type] = val;
        SaveStats();
    }
    
    public void ResetAllStats()
    {
		// Each ResetStat call also raises the save flag, but the flag is a bool, so the whole loop
		// still produces one save.
		for(int i = 0; i < (int)(Stat.Count); i++)
		{
			ResetStat((Stat)i, true);
		}
        SaveStats();
    }

	public void SaveStats()
	{
		_saving = true;
	}

	private void LateUpdate() 
	{
		if (_saving == true) 
		{
			// The flag is cleared before Save is called, so any SaveStats issued after this point
			// triggers another save on the next frame.
			_saving = false;
			EB.Sparx.Hub.Instance.SaveLoadManager.Save(this);
		}
	}

	#region ISaveLoadInterface implementation

	public bool OnlyLoadLocal 
	{
		get 
		{
			return (false);
		}
	}

	/// <summary>
	/// Each stat is written under its enum name; Count and None are not written.
	/// </summary>
	public System.Collections.IEnumerator Save (Id userId, System.Collections.Hashtable data)
	{
        data[Stat.Wins.ToString()] = (this._stats[(int)Stat.Wins]);
        data[Stat.GamesPlayed.ToString()] = (this._stats[(int)Stat.GamesPlayed]);
        data[Stat.Kills.ToString()] = (this._stats[(int)Stat.Kills]);
        data[Stat.Deaths.ToString()] = (this._stats[(int)Stat.Deaths]);
        data[Stat.TotalRivets.ToString()] = (this._stats[(int)Stat.TotalRivets]);
        data[Stat.PromoGamesPlayed.ToString()] = (this._stats[(int)Stat.PromoGamesPlayed]);
        data[Stat.PromosDisplayed.ToString()] = (this._stats[(int)Stat.PromosDisplayed]);
        data[Stat.Points.ToString()] = (this._stats[(int)Stat.Points]);
        data[Stat.Suicides.ToString()] = (this._stats[(int)Stat.Suicides]);
		data[Stat.Upgrades.ToString()] = (this._stats[(int)Stat.Upgrades]);
		yield break;
	}
	
	public System.Collections.IEnumerator Load (Id userId, System.Collections.Hashtable data)
	{
		//  Reset by default, as we might be missing stats on the network (new/additional stats).
		for(int i = 0; i < (int)(Stat.Count); i++)
		{
			_stats[i] = 0;
		}

		// Keys are matched to enum names by string. Empty keys, unknown names and values that do
		// not parse as floats are skipped, so stats missing from the data stay at 0.
		foreach(object savedStat in data.Keys)
		{
			float savedStatValue = 0;
			if (string.IsNullOrEmpty(savedStat.ToString()) == false && float.TryParse(data[savedStat].ToString(), out savedStatValue) == true)
			{
				foreach(Stat stat in Enum.GetValues(typeof(Stat)))
				{
					if (savedStat.ToString() == stat.ToString())
					{
						_stats[(int)stat] = savedStatValue;
					}
				}
			}
		}
		yield break;
	}
	
	public System.Collections.IEnumerator PostLoad (Id userId)
	{
		yield break;
	}

	public string Key
	{
		get { return ("stats"); }
	}
	
	public bool PostLoadSaveRequired 
	{
		get { return (_saveRequired); }
	}
	#endregion

	/// <summary>
	/// None and Count leave the array untouched but still raise the save flag when save is true.
	/// </summary>
	public void ResetStat(Stat statType, bool save = true)
	{
		if ((statType != Stat.None) && (statType != Stat.Count))
		{
			_stats[(int)statType] = 0;
		}

		if (save == true)
		{
			SaveStats();
		}
	}
}
