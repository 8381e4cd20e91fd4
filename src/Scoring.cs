/*
 * Keeps per-team match totals (points, kills, deaths, suicides), maps players to teams and ranks
 * teams by score. Gameplay calls PlayerDied locally, which sends RPCs to the server. Only the
 * owning view applies AddScore and AddKill, re-sorts ranks in SendUpdate and replicates _scores
 * and the death list through OnSerializeView, where other instances overwrite their copies and
 * re-sort. Awake must run first because it creates every collection, and OnNetworkLoadedLevel must
 * run before any RPC path because it sets _view. After the match, SortEndGamePlayers orders the
 * players for results, while Report, ReportChampionship and UpdateHoF send the local team's totals
 * to leaderboards.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using EB.Sparx;

public class Scoring : UnityEngine.MonoBehaviour 
{
    /// <summary>
    /// Set in OnNetworkLoadedLevel and null until then, so AddScore, AddKill and PlayerDied all
    /// depend on that message having arrived.
    /// </summary>
    private ReplicationView _view;
    /// <summary>
    /// Totals keyed by team index. A team has no entry until it first scores or dies, and every
    /// lookup of a missing team yields a zeroed Score.
    /// </summary>
    private Dictionary<int, Score> _scores;
    /// <summary>
    /// Player id to team index, filled once in Awake from player.Index modulo the team count.
    /// </summary>
    private Dictionary<uint, int> _playerToTeam;
    /// <summary>
    /// Team indices ordered best first. SendUpdate re-sorts it, and a team's rank is its position
    /// plus one.
    /// </summary>
    private List<int> _ranks;
    /// <summary>
    /// One streak tracker per team index, in team order.
    /// </summary>
    private List<BonusMultiplier> _multipliers;
    /// <summary>
    /// Deaths in the order they were recorded, used for Order mode and for sudden-death ranking.
    /// OnSerializeView replicates this list.
    /// </summary>
    private List<DeadPlayer> _deadPlayers;
    /// <summary>
    /// Players in the order shown at the end of the game. It starts in game order and
    /// SortEndGamePlayers rebuilds it.
    /// </summary>
    private List<EB.Sparx.Player> endGamePlayerList;
    private ScoringMode _mode;
    /// <summary>
    /// XORed with player ids to break exact ties. It is drawn once per instance in Awake, so a
    /// given tie resolves the same way for the whole match on this instance.
    /// </summary>
    private uint _tieBreakSeed;
    
    public ScoringMode Mode { get { return _mode; } }

    public static Scoring Instance { get; set; }
    
    public enum ScoringMode
    {
        Points,
        Kill,
        Order
    }
    
    /// <summary>
    /// Registers the singleton and creates all collections. Teams are set up only when a game
    /// exists; otherwise the maps stay empty and every player resolves to team -1.
    /// </summary>
    void Awake()
    {
        Instance = this;
        _scores = new Dictionary<int, Score>(4);
        _playerToTeam = new Dictionary<uint, int>(4);
        _ranks = new List<int>(4);
        _multipliers = new List<BonusMultiplier>(4);
        _deadPlayers = new List<DeadPlayer>();
        _tieBreakSeed = (uint)UnityEngine.Random.Range(0, int.MaxValue);
        

        Game game = Hub.Instance.GameManager.Game;
        
        if (game != null)
        {
            int teamCount = GameAttributes.GetTeamCount();
            //Setup teams, ranks, and map players to teams
            for (int i = 0; i < teamCount; i++)
            {
                // Ranks start in team-index order 0, 1, 2, which is also the order SendUpdate uses
                // for tied scores.
                _ranks.Add(i);
                BonusMultiplier multiplier = new BonusMultiplier();
                multiplier.multiplier = (EB.SafeInt)1;
                _multipliers.Add(multiplier);
            }
            
            foreach (EB.Sparx.Player player in game.Players)
            {
                // Players are spread round-robin. With 2 teams, indices 0, 2 and 4 go to team 0
                // and 1 and 3 go to team 1; when the team count equals the player count, each
                // player is a team.
                int team = player.Index % teamCount;
                _playerToTeam[player.PlayerId] = team;
            }

            endGamePlayerList = new List<EB.Sparx.Player> (game.Players);
        }

        // -1 means the level did not rise this session; UpdateHoF overwrites it.
        SessionHoFLevel = -1; 
    }

    /// <summary>
    /// Reports the local player's whole-team totals, not individual stats, to the points and kills
    /// leaderboards keyed by level name. For public games with an active tournament it also sends
    /// the given xp and the four totals. Finally it adds the points to the local stat.
    /// </summary>
    public void Report( int xp )
    {
        int teamId = GetTeamId(EB.Replication.Manager.LocalPlayerId);
        Score teamScore = new Score();
        // For a team with no entry, TryGetValue writes a default Score, so every total reports as
        // zero.
        _scores.TryGetValue(teamId, out teamScore);

        // The scene name is used as the level key only when no game is present.
        string level = EB.Assets.CurrentScene;
        EB.Sparx.Game game = Hub.Instance.GameManager.Game;
        if( game != null ) {
            level = GameAttributes.GetValue( GameAttributes.AttributeType.Level, game.Attributes );
        }
        Hub.Instance.LeaderboardManager.ReportScore( (int)Leaderboard.Points, 
			level, LeaderboardManager.UpdateType.Add, 
            (int)teamScore.points);
        Hub.Instance.LeaderboardManager.ReportScore( (int)Leaderboard.Kills, 
			level, LeaderboardManager.UpdateType.Add, 
            (int)teamScore.kills);

        TournamentManager tm = Hub.Instance.GetManager<TournamentManager>();
        if( game != null && tm != null && !game.IsPrivate && tm.Active != null ) {

            Hashtable values = new Hashtable();
            values["xp"] = xp;
            values["points"] = teamScore.points;
            values["kills"] = teamScore.kills;
            values["deaths"] = teamScore.deaths;
            values["suicides"] = teamScore.suicides;

            Hashtable matchAttributes = game.Attributes;
            Hashtable playerAttributes = game.LocalPlayer.Attributes;

            tm.Report( values, matchAttributes, playerAttributes );
        }

        StatManager.Instance.IncrementStat(StatManager.Stat.Points, (int)teamScore.points);
    }

	/// <summary>
	/// Sends the local team's result to the championship leaderboard, but only when the game's
	/// championship attribute is on and the selected stage is found in the selected division.
	/// Unlike Report, it reads game without a null check.
	/// </summary>
	public void ReportChampionship()
	{
		int teamId = GetTeamId(EB.Replication.Manager.LocalPlayerId);
		Game game = Hub.Instance.GameManager.Game;
        Score teamScore = new Score();
        _scores.TryGetValue(teamId, out teamScore);

        EB.Sparx.Player player = game.GetPlayer(game.LocalPlayer.UserId);
        CharacterDB.Recipe recipe = new CharacterDB.Recipe(player.Attributes["recipe"]);
        int headPart = recipe.GetPart(CharacterDB.Category.kHead);

        EB.Debug.Log("OReportChampionship 4");
		GameAttributes.ChampionshipType championshipMode = GameAttributes.GetChampionshipMode(GameAttributes.GetValue(GameAttributes.AttributeType.Championship, game.Attributes));

		if (championshipMode == GameAttributes.ChampionshipType.kOn)
		{
			int divisionIndex = ChampionshipData.Instance.GetSelectedDivision();
			Division.Stage stage = ChampionshipData.Instance.GetSelectedStage();
			Division division = ChampionshipData.Instance.GetDivision(divisionIndex);
			int stageIndex = division.FindIndexForStage(stage);
			if (stageIndex >= 0)
			{
				// Packs division and stage into one board key, e.g. division 2 stage 5 gives 205.
				// Keys stay distinct only while stage indices stay below 100.
				int divisionStage = divisionIndex * 100 + stageIndex;
				// In KillCount stages kills become the primary value and points the secondary one.
				// Other stage modes report points first and kills second, with the secondary value
				// sent as a string alongside the head part.
				int points = (int)(stage._mode == GameAttributes.GameModeType.KillCount ? teamScore.kills : teamScore.points);
				int kills = (int)(stage._mode == GameAttributes.GameModeType.KillCount ? teamScore.points : teamScore.kills);
				Hub.Instance.LeaderboardManager.ReportScore((int)Leaderboard.Championship, divisionStage.ToString(), LeaderboardManager.UpdateType.Add, points, kills.ToString(), headPart.ToString());
			}
		}
        EB.Debug.Log("OReportChampionship 5");
	}

    /// <summary>
    /// Counts distinct teams among mapped players that the game still finds. It returns true only
    /// when at least two are present, so four players all on team 0 give false.
    /// </summary>
    public bool CheckTeams()
    {
        EB.Sparx.Game game = Hub.Instance.GameManager.Game;
        if (game != null)
        {
            Hashtable teamHash = new Hashtable();
            foreach (KeyValuePair<uint, int> pair in _playerToTeam)
            {
                EB.Sparx.Player player = game.GetPlayer(pair.Key);
                if (player != null)
                    teamHash[pair.Value] = 1;
            }

            //If we have more than one team, return true
            if (teamHash.Count > 1)
                return true;
            UnityEngine.Debug.Log("Not enough teams to play");
        }

        return false;
    }

    [RPC]
    public void SetScoringMode(int mode)
    {
        // The int maps by value: 0 is Points, 1 is Kill, 2 is Order. Ranks are re-sorted because
        // GetScoreByTeam reads a different total per mode.
        _mode = (ScoringMode)mode;
        SendUpdate();
    }
        
    void OnNetworkLoadedLevel()
    {
        // Reuses or adds a ReplicationView and makes this component its observed object, so
        // OnSerializeView runs with reliable delta-compressed state.
        _view = gameObject.GetComponent<ReplicationView>() ??
            gameObject.AddComponent<ReplicationView>();
        _view.observed = this;
        _view.stateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;
        _view.migrationSynchronization = EB.Replication.NetworkMigrationSynchronization.Reliable;
    }    
    
    [RPC]
    public void AddScore(uint playerId, int score)
    {
        // Only the owning view changes totals; other instances receive them through
        // OnSerializeView.
        if (_view.isMine)
        {
            Score teamScore = new Score();
            int teamId = GetTeamId(playerId);
            _scores.TryGetValue(teamId, out teamScore);
            // Points never drop below zero: a team at 3 that gets -5 ends at 0.
            teamScore.points = (EB.SafeInt)Mathf.Max(0, (int)(teamScore.points + (EB.SafeInt)score));
            // Score is a struct, so the changed copy must be written back or the update is lost.
            _scores[teamId] = teamScore;

            if (score > 0)
            {
                EB.Sequence.Component.Activate(null, playerId, typeof(SequenceEvent_PlayerScored));
            }

            SendUpdate();
        }       
    }
    
    /// <summary>
    /// The victim's team always gains a death. If the attacker is uint.MaxValue or the victim, it
    /// counts as a suicide and the victim's team gets the points. Otherwise the attacker's team
    /// gets killCount and the points times its streak multiplier. A teammate kill from PlayerDied
    /// arrives with killCount -1 and suicide points but is not a suicide here, so the attacker's
    /// team loses a kill and takes those points multiplied.
    /// </summary>
    [RPC]
    private void AddKill(uint attackerId, int killCount, int points, uint victimId)
    {
        if (_view.isMine)
        {
            Score teamScore = new Score();
            int teamId = GetTeamId(victimId);
            bool wasSuicide = false;
            if (teamId != -1)
            {
                _scores.TryGetValue(teamId, out teamScore);

                teamScore.deaths++;
                if (attackerId == uint.MaxValue || attackerId == victimId)
                {
                    wasSuicide = true;
                    teamScore.suicides++;
                    teamScore.points = (EB.SafeInt)Mathf.Max(0, (int)(teamScore.points + (EB.SafeInt)points));
                }

                _scores[teamId] = teamScore;
            }

            Score attackersTeamScore = new Score();
            int attackerTeamId = GetTeamId(attackerId);
            if (attackerTeamId != -1 && !wasSuicide)
            {               
                _scores.TryGetValue(attackerTeamId, out attackersTeamScore);
                int bonusPoints = points;
                // For example, 10 points with a multiplier of 3 add 30.
                bonusPoints *= GetAndUpdateMultiplier(attackerId, wasSuicide);
                attackersTeamScore.kills += (EB.SafeInt)killCount;
                attackersTeamScore.points = (EB.SafeInt)Mathf.Max(0, (int)(attackersTeamScore.points + (EB.SafeInt)bonusPoints));
                _scores[attackerTeamId] = attackersTeamScore;

                // A teammate kill (killCount -1) fires no scored event.
                if (killCount > 0)
                {
                    EB.Sequence.Component.Activate(null, attackerId, typeof(SequenceEvent_PlayerScored));
                }
            }

            SendUpdate();
        }
    }

    [RPC]
    private void AddDeadPlayer(uint playerId)
    {
        // Stamps the current frame of the receiving machine. Unlike AddKill, there is no ownership
        // check.
        _deadPlayers.Add(new DeadPlayer(playerId, UnityEngine.Time.frameCount));

        var game = Hub.Instance.GameManager.Game;
        // Once all but one player are dead, for example 3 of 4, the sudden-death end sequence
        // fires. In SP mode the local player's own death also triggers it.
        if (_deadPlayers.Count >= game.Players.Count - 1)
        {
            EB.Sequence.Component.Activate(null, null, typeof(SequenceEvent_SuddenDeathGameEnd));
        }
        else if (playerId == game.LocalPlayer.PlayerId && GameAttributes.GetMode(GameAttributes.GetValue(GameAttributes.AttributeType.Mode)) == GameAttributes.ModeType.SP)
        {
            EB.Sequence.Component.Activate(null, null, typeof(SequenceEvent_SuddenDeathGameEnd));
        }
    }

    [RPC]
    private void DisplayMultiplier(int multiplier)
    {
        // Runs on every client because GetAndUpdateMultiplier sends it to RPCMode.All. The message
        // stays up for the tuned duration.
        GameHUD hud = Setup.Instance.GetComponent<HUD>().HudObject.GetComponent<GameHUD>();
        hud.ShowMessage(EB.Localizer.Format("ID_GAME_MESSAGE_MULTIPLIER", multiplier), Tuning.Instance.Timer_Multiplier);
    }
    
    /// <summary>
    /// A kill within Scoring_Bonus_Multiplier_Timer seconds of the team's previous kill raises the
    /// multiplier by one, up to Scoring_Bonus_Multiplier_Max, and announces it; a later kill resets
    /// it to 1. With a 5-second timer and a max of 4, kills at t=10, 12, 14 and 30 give 1, 2, 3 and
    /// 1.
    /// </summary>
    private int GetAndUpdateMultiplier(uint playerId, bool suicide)
    {
        if (suicide)
            return 1;
        
        int team = GetTeamId(playerId);
        if (team < _multipliers.Count)
        {
            var multiplier = _multipliers[team];
            float time = UnityEngine.Time.time;
            float diff = (float)((EB.SafeFloat)time - multiplier.lastKillTime);
            if (diff < Tuning.Instance.Scoring_Bonus_Multiplier_Timer)
            {                
                ++multiplier.multiplier;
                multiplier.multiplier = (EB.SafeInt)Mathf.Min((int)multiplier.multiplier, Tuning.Instance.Scoring_Bonus_Multiplier_Max);
                
                var multi = (int)multiplier.multiplier;
                _view.RPC("DisplayMultiplier", RPCMode.All, multi);                
            }
            else
            {
                multiplier.multiplier = (EB.SafeInt)1;
            }

            // The time is stamped on every kill, so the window counts from the latest kill, not
            // from the start of the streak.
            multiplier.lastKillTime = (EB.SafeFloat)time;
            return (int)multiplier.multiplier;
        }
        
        EB.Debug.LogWarning("Invalid team!");
        return 1;
    }
    
    /// <summary>
    /// Unmapped players give -1. AddKill checks for it, and score lookups for -1 return zeros.
    /// </summary>
    public int GetTeamId(uint playerId)
    {
        int team;
        if (_playerToTeam.TryGetValue(playerId, out team))
        {
            return team;
        }
        return -1;
    }
    
    /// <summary>
    /// Runs locally and forwards to the server. When both ids are unmapped they both give -1 and
    /// match, so the death takes the suicide branch.
    /// </summary>
    public void PlayerDied(uint playerId, uint attacker)
    {
        if (_mode == ScoringMode.Order)
            _view.RPC("AddDeadPlayer", RPCMode.Server, playerId);
                
        int playerTeam = GetTeamId(playerId);
        int attackerTeam = GetTeamId(attacker);
        
        // Self or teammate kills and kills with no attacker send killCount -1 with suicide points;
        // all others send 1 with kill points.
        if (playerTeam == attackerTeam || attacker == uint.MaxValue)
            _view.RPC("AddKill", RPCMode.Server, attacker, -1, Tuning.Instance.Scoring_Points_Suicide, playerId);
        else
            _view.RPC("AddKill", RPCMode.Server, attacker, 1, Tuning.Instance.Scoring_Points_Kill, playerId);
    }
    
    //Debugging
    private void Print()
    {
        foreach (KeyValuePair<int, Score> k in _scores)
        {
            EB.Debug.Log("Score: Team: " + k.Key + " point: " + k.Value.points + " kills " + k.Value.kills);
        }
    }
    
    public List<DeadPlayer> GetDeathOrder()
    {
        // Returns the live list, so callers see later additions and the clearing done in
        // OnSerializeView.
        return _deadPlayers;
    }
    
    public bool GetIsDead(uint playerId)
    {
        foreach (var dead in _deadPlayers)
        {
            if (dead.playerId == playerId)
                return true;
        }

        return false;
    }
    
    public int GetScoreByTeam(int teamId)
    {
        Score teamScore = new Score();
        _scores.TryGetValue(teamId, out teamScore);
        switch (_mode)
        {
            // Kill mode ranks by kills minus suicides, e.g. 7 kills and 2 suicides give 5. Points
            // and Order modes use points.
            case ScoringMode.Kill: return (int)(teamScore.kills - teamScore.suicides);
            default: return (int)(teamScore.points);
        }

    }    
    
    public int GetScoreByPlayer(uint playerId)
    {
        return GetScoreByTeam(GetTeamId(playerId));        
    }
    
    public int GetRankByPlayer(uint playerId)
    {
        int teamId = GetTeamId(playerId);
        return GetRankByTeam(teamId);
    }
    
    public int GetRankByTeam(int teamId)
    {
        // An unknown team gives IndexOf -1 and so rank 0. Known teams rank from 1, which is best.
        int rank = _ranks.IndexOf(teamId);
        return rank + 1;
    }
    
    public int GetKillsByTeam(int teamId)
    {
        Score teamScore = new Score();
        _scores.TryGetValue(teamId, out teamScore);
        return (int)teamScore.kills;
    }

    public int GetPointsByTeam(int teamId)
    {
        Score teamScore = new Score();
        _scores.TryGetValue(teamId, out teamScore);
        return (int)teamScore.points;
    }
    
    public int GetKillsByPlayer(uint playerId)
    {
        return GetKillsByTeam(GetTeamId(playerId));
    }
    
    public int GetSuicidesByTeam(int teamId)
    {
        Score teamScore = new Score();
        _scores.TryGetValue(teamId, out teamScore);
        return (int)teamScore.suicides;
    }
    
    public int GetSuicidesByPlayer(uint playerId)
    {
        return GetSuicidesByTeam(GetTeamId(playerId));
    }
    
    public int GetDeathsByTeam(int teamId)
    {
        Score teamScore = new Score();
        _scores.TryGetValue(teamId, out teamScore);
        return (int)teamScore.deaths;
    }
    
    public int GetDeathsByPlayer(uint playerId)
    {
        return GetDeathsByTeam(GetTeamId(playerId));
    }
    
    private void SendUpdate()
    {
        // Sorts by score, highest first, and then notifies screens; receivers are optional.
        _ranks.Sort(delegate(int team1, int team2)
        {
            int t1 = GetScoreByTeam(team1);
            int t2 = GetScoreByTeam(team2);
            
            if (t1 == t2)
                return team1 < team2 ? -1 : 1;
            return t1 > t2 ? -1 : 1;
        });

        ScreenManager.Instance.BroadcastMessage("OnScoringUpdated", SendMessageOptions.DontRequireReceiver);
    }
      
    void OnSerializeView(EB.BitStream bs)
    {
        // The writer sends the team count, then id, points, kills, deaths and suicides for each
        // team, then the death count and an (id, frame) pair for each death. The reader must use
        // the same order, and it replaces local state outright.
        if (bs.isReading)
        {
            _scores.Clear();
            int count = 0;
            bs.Serialize(ref count);
            for (int i = 0; i < count; i++)
            {
                int team = 0;
                Score score = new Score();
                bs.Serialize(ref team);
                bs.Serialize(ref score.points);
                bs.Serialize(ref score.kills);
                bs.Serialize(ref score.deaths);
                bs.Serialize(ref score.suicides);
                _scores[team] = score;
            }
            
            _deadPlayers.Clear();
            count = 0;
            bs.Serialize(ref count);
            for (int i = 0; i < count; i++)
            {
                uint player = 0;
                int frameNumber = 0;
                bs.Serialize(ref player);
                bs.Serialize(ref frameNumber);
                _deadPlayers.Add(new DeadPlayer(player, frameNumber));
            }

            SendUpdate();
        }
        else
        {
            int count = _scores.Count;
            bs.Serialize(ref count);
            foreach (KeyValuePair<int, Score> pair in _scores)
            {
                int team = pair.Key;
                Score score = pair.Value;
                bs.Serialize(ref team);
                bs.Serialize(ref score.points);
                bs.Serialize(ref score.kills);
                bs.Serialize(ref score.deaths);
                bs.Serialize(ref score.suicides);
            }
            
            count = _deadPlayers.Count;
            bs.Serialize(ref count);
            foreach (var dead in _deadPlayers)
            {
                var player = dead.playerId;
                var frameNumber = dead.deathFrame;
                bs.Serialize(ref player);
                bs.Serialize(ref frameNumber);
            }
        }
    }
    public void SortEndGamePlayers()
    {
        // Rebuilds from the replication manager's current players, best first.
        endGamePlayerList = new List<EB.Sparx.Player> (EB.Replication.Manager.Players);
        endGamePlayerList.Sort (SortPlayersEndGame);
    }
    
    public List<EB.Sparx.Player> GetEndGamePlayers()
    {
        return endGamePlayerList;
    }
    
    /// <summary>
    /// A negative result puts a first. Teammates compare as 0, so their relative order is not
    /// fixed. Sudden-death games rank by death order, and other games rank by score and then by
    /// mode-specific tie-breakers.
    /// </summary>
    private int SortPlayersEndGame(EB.Sparx.Player a, EB.Sparx.Player b)
    {
        Scoring scoring = Scoring.Instance;
        
        int aTeamId = scoring.GetTeamId (a.PlayerId);
        int bTeamId = scoring.GetTeamId (b.PlayerId);
        
        if (aTeamId == bTeamId) {
            return 0;
        }
        
        EB.Sparx.Game game = Hub.Instance.GameManager.Game;
        GameAttributes.GameModeType gameMode = GameAttributes.GetGameMode(GameAttributes.GetValue(GameAttributes.AttributeType.GameMode));


        // Sudden Death Mode games can rank by death order
        if (gameMode == GameAttributes.GameModeType.SuddenDeath)
        {
            List<Scoring.DeadPlayer> deathOrder = Instance.GetDeathOrder();
                        
            // 0 means the player is not in the death list, that is, still alive.
            int aDeathFrame = 0, bDeathFrame = 0;
            foreach (Scoring.DeadPlayer dp in deathOrder)
            {
                if (dp.playerId == a.PlayerId)
                {
                    // the time the player died
                    aDeathFrame = dp.deathFrame;
                }
                else if (dp.playerId == b.PlayerId)
                {
                    // the time the player died
                    bDeathFrame = dp.deathFrame;
                }
            }
            
            if (aDeathFrame == bDeathFrame)
            {
                // Condition for scoring in MP after game ends
                if (GameAttributes.GetMode(GameAttributes.GetValue(GameAttributes.AttributeType.Mode)) != GameAttributes.ModeType.SP && aDeathFrame == 0)
                {
                    // Outside SP, when neither player has a recorded death, the local player is
                    // placed after the other.
                    if (a.PlayerId == game.LocalPlayer.PlayerId)
                        return 1;
                    if (b.PlayerId == game.LocalPlayer.PlayerId)
                        return -1;
                }
                int aScore = scoring.GetScoreByTeam(aTeamId);
                int bScore = scoring.GetScoreByTeam(bTeamId);
                
                // XOR with the seed gives an order that varies by seed and never returns 0 for
                // distinct ids.
                if (aScore == bScore)
                {
					// No Ties. Players are given an equal chance to win.
					return (a.PlayerId ^ _tieBreakSeed) > (b.PlayerId ^ _tieBreakSeed) ? 1 : -1;
                }
                else
                    return bScore - aScore;
            }
            else
            {      
                // SD FINISH TIE BREAKER #3, TIE BREAKER DUE TO CLOCK RUNNING OUT                
                if(aDeathFrame == 0)
                {
                    // A player still alive ranks above one who died.
                    return -1;
                }

                if(bDeathFrame == 0)
                {
                    return 1;
                }

                // A later death ranks higher: a at frame 500 and b at 300 give -200, so a comes
                // first.
                return bDeathFrame - aDeathFrame;
            }       
        }
        else //living game
        {
            // Tie Breaker #1 Ranking Scores
            int aScore = scoring.GetScoreByTeam(aTeamId);
            int bScore = scoring.GetScoreByTeam(bTeamId);
            
            // Tie Breaker #2 Ranking Kills
            int rank = 0;
            
            // Equal scores fall through to mode-specific tie-breakers; modes with none go straight
            // to the seeded order.
            if (aScore == bScore)
            {
                // Killcount
                if (gameMode == GameAttributes.GameModeType.KillCount)
                {
                    // In championship play the local player wins an equal KillCount score.
                    if(GameAttributes.GetChampionshipMode(GameAttributes.GetValue(GameAttributes.AttributeType.Championship, game.Attributes)) == GameAttributes.ChampionshipType.kOn)
                    {
                        // In championship mode, if a was a human they are the winner, otherwise b wins by default 
                        if(a.PlayerId == EB.Replication.Manager.LocalPlayer.PlayerId) rank = -1;
                        else if(b.PlayerId == EB.Replication.Manager.LocalPlayer.PlayerId) rank = 1;
                    }
                    else
                    {
                        // KC goes Points, then kills.
                        aScore = GetPointsByTeam(aTeamId);
                        bScore = GetPointsByTeam(bTeamId);
                        rank = bScore - aScore;
                    }
                }
                else if (gameMode == GameAttributes.GameModeType.DeathMatch ||  gameMode == GameAttributes.GameModeType.TeamDeathMatch)
                {
                    // TDM & KT goes Kills then points
                    aScore = GetKillsByTeam(aTeamId);
                    bScore = GetKillsByTeam(bTeamId);
                    rank = bScore - aScore;
                }
				
				// No ties. Players are given an equal chance to win.
				if(rank == 0) 
				{
					return (a.PlayerId ^ _tieBreakSeed) > (b.PlayerId ^ _tieBreakSeed) ? 1 : -1;
				}
				return rank;
            }
            
            // The higher score comes first, e.g. a on 12 and b on 8 give -4.
            return bScore - aScore;
        }
    }
    
    /// <summary>
    /// Reads each end-game player's "hofp" attribute as a double or int into an array, leaving
    /// other types at 0. With more than one player and HoFData present, it computes an award from
    /// the profile level, the local team's rank, the local score and that array, then adds it to
    /// the profile. It records the award and any level rise, then submits the profile total to the
    /// hall of fame board with ReplaceHighest.
    /// </summary>
    public void UpdateHoF()
    {
        EB.Sparx.Player p = EB.Replication.Manager.LocalPlayer;
        List<EB.Sparx.Player> endGamePlayerList = GetEndGamePlayers();
        int[] players = new int[endGamePlayerList.Count];

        EB.Debug.Log(">>>> I got me players = " + endGamePlayerList.Count);

        int oldLevel = Profile.Instance.HoFLevel();
        int hof = 0;
        // no points in story mode
        if( endGamePlayerList.Count > 1 ) 
        {
            for (int i = 0; i < endGamePlayerList.Count; i++)
            {
                if (endGamePlayerList[i].Attributes.ContainsKey("hofp"))
                {
                    System.Type t = endGamePlayerList[i].Attributes["hofp"].GetType();
                    if (t == typeof(double))
                    {
                        double val = (double)endGamePlayerList[i].Attributes["hofp"];
                        players[i] = (int)val;
                    }
                    else if (t == typeof(int))
                    {
                        players[i] = (int)endGamePlayerList[i].Attributes["hofp"];
                    }
                }
            }

             //debug
            foreach( int foo in players )
            {
                EB.Debug.Log("POINTS " + foo);
            }

            if (HoFData.Instance != null)
            {
                // Zero-based, so the best team is 0.
                int position = this.GetRankByTeam( this.GetTeamId(p.PlayerId) ) - 1;

                // Non-recorded HoF points
                hof = HoFData.Instance.Points(Profile.Instance.HoFLevel(), position, this.GetScoreByPlayer(p.PlayerId), players);
                Profile.Instance.HoFPoints += hof;
            }
        }

        int newLevel = Profile.Instance.HoFLevel();
        SessionHoFLevel = -1;
        // Set only when the award pushed the level up; otherwise it stays -1.
        if (newLevel > oldLevel)
        {
            SessionHoFLevel = newLevel;
        }
        SessionHoF = hof;
        EB.Debug.Log(string.Format("HoF points awarded for place {0} points {1} : {2}", GetRankByPlayer(p.PlayerId) - 1, GetScoreByPlayer(p.PlayerId), hof ));

        // string.Empty is passed as the default for both values.
        string userAlias = EB.Dot.String("name", p.Attributes, string.Empty);
        string mainCharId = EB.Dot.String("recipe.p[0]", p.Attributes, string.Empty);

        Hub.Instance.LeaderboardManager.ReportScore(
            (int)Leaderboard.HallOfFame,
			string.Empty,
            LeaderboardManager.UpdateType.ReplaceHighest,
            Profile.Instance.HoFPoints,
            userAlias,
            mainCharId);
    }

    /// <summary>
    /// Set by UpdateHoF; 0 when there was one player or no HoFData.
    /// </summary>
    public int SessionHoF
    {
        get;
        private set;
    }
    public int SessionHoFLevel
    {
        get;
        private set;
    }

    /// <summary>
    /// deathFrame is Time.frameCount on the machine that recorded the death, or the value
    /// replicated from it.
    /// </summary>
    public class DeadPlayer
    {
        public uint playerId;
        public int deathFrame;

        public DeadPlayer (uint id, int frame)
        {
            playerId = id;
            deathFrame = frame;
        }
    }
    
    /// <summary>
    /// lastKillTime starts at its default, so the first kill compares against that value.
    /// </summary>
    private class BonusMultiplier
    {
        public EB.SafeInt multiplier;
        public EB.SafeFloat lastKillTime;
    }
    
    /// <summary>
    /// A value type, so every change must be written back into _scores.
    /// </summary>
    private struct Score
    {
      public EB.SafeInt points;
      public EB.SafeInt kills;
      public EB.SafeInt deaths;
      public EB.SafeInt suicides;
    }
}
