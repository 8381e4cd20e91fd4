/*
 * Works out and grants the local player's rewards at the end of a match and on level-up, and
 * grants championship items. The single instance registers itself in Awake and is reached through
 * the static Instance. CalculateEndGameRewards computes a placement bonus, scales it by the share
 * of match time elapsed, adds a score-based extra, and finally applies a hall-of-fame multiplier
 * to rivets only. The results stay in RewardRivets and RewardXP for other code to read. In
 * SuddenDeath the rank comes from Scoring.GetEndGamePlayers(), so Scoring.SortEndGamePlayers
 * should run first, or the list keeps the order it was given in Scoring.Awake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB.Sparx;

public class RewardsManager : MonoBehaviour 
{
    public RewardsManager() { }
    
    /// <summary>
    /// Set by Awake. It stays null until an instance wakes, and a later instance replaces an
    /// earlier one.
    /// </summary>
    private static RewardsManager _instance = null;
    public static RewardsManager Instance
    {
        get { return _instance; }
    }
  
    public int RewardRivets
    {
        get;
        set;
    }

    public int RewardXP
    {
        get;
        set;
    }

    public bool DidLevel
    {
        get;
        set;
    }

    public bool ChampionshipFirstTimeAttempt
    {
        get;
        set;
    }

    /// <summary>
    /// Filled by GrantChampionshipRewards. After that call it is never null, because a null
    /// argument is replaced by an empty array.
    /// </summary>
    public ChampionshipPrefab.Reward[] ChampionshipRewardItems
    {
        get;
        private set;
    }

    public ChampionshipPrefab.Reward ChampionshipRewardUiOverride
    {
        get;
        private set;
    }

    private void Awake()
    {
        _instance = this; 
    }

    /// <summary>
    /// The result is (rank bonus × clamp(percentTimeElapsed, 0, 1)) + team score × mode multiplier,
    /// and rivets are then multiplied by the HoF rivet multiplier. Example: a rank-2 bonus of 100
    /// rivets at 0.5 elapsed gives 50. A score of 20 with rivetMultiplier 1.5 adds 30, making 80. A
    /// HoF multiplier of 1.25 then gives 100. XP gets no HoF step.
    /// </summary>
    public void CalculateEndGameRewards( float percentTimeElapsed )
    {

        // Resetting first means a missing table entry or an out-of-range rank yields zero rather
        // than the previous match's values.
        RewardRivets = 0;
        RewardXP = 0;

	    // Each games mode has its own reward bonus per rank
        List<EB.Sparx.Player> endGamePlayerList = Scoring.Instance.GetEndGamePlayers();		    
        Game game = Hub.Instance.GameManager.Game;
	    GameAttributes.GameModeType gameMode = GameAttributes.GetGameMode(GameAttributes.GetValue(GameAttributes.AttributeType.GameMode));

        // Rank 0 means not found. In SuddenDeath it stays 0 if the local player is absent from the
        // end-game list, and that leads to the warning branch.
        int localPlayerRank = 0;
        // SuddenDeath ranks by 1-based position in the end-game player list. Other modes use the
        // team rank from Scoring, which is 0 for a team id missing from its ranking.
        if (gameMode == GameAttributes.GameModeType.SuddenDeath)
        {
            for (int i = 0; i < endGamePlayerList.Count; ++i)
            {
                EB.Sparx.Player p = endGamePlayerList[i];

                if (p.PlayerId == game.LocalPlayer.PlayerId)
                {
                    localPlayerRank = i + 1;
                    break;
                }
            }
        }
        else
        {
            int teamId = Scoring.Instance.GetTeamId(game.LocalPlayer.PlayerId); 
            localPlayerRank = Scoring.Instance.GetRankByTeam(teamId);
        }
        // Ranks above 4 get no placement bonus. rivetBonus and xpBonus are indexed by rank - 1, so
        // each mode's entry needs at least four values.
        const int maximumInterestingRank = 4;
        
        if (localPlayerRank >= 1 && localPlayerRank <= maximumInterestingRank)
        {
            // The first entry for the current mode wins. If no entry matches, both rewards stay
            // zero.
            foreach (var bonusReward in Tuning.Instance.PlaceRewardTable)
            {
                if (bonusReward.GameMode == gameMode)
                {
                    RewardRivets = bonusReward.rivetBonus[localPlayerRank - 1];
                    RewardXP = bonusReward.xpBonus[localPlayerRank - 1];
                    break;
                }
            }
        }
        else
        {
            EB.Debug.LogWarning("Rank " + localPlayerRank + "" + " out of range, no rank bonus!");
        }


        Debug.Log("Modifying rewards by % time elapsed: " + percentTimeElapsed);

        // The elapsed fraction is capped to 0..1, and the int cast truncates toward zero. Example:
        // 75 × 0.5 = 37.5 becomes 37.
        RewardRivets = (int) (RewardRivets * Mathf.Clamp(percentTimeElapsed, 0f, 1f));
        RewardXP = (int) (RewardXP * Mathf.Clamp(percentTimeElapsed, 0f, 1f));

        // Additionally, points * multiplier reward per game mode
        foreach (var pointReward in Tuning.Instance.PointRewardTable)
        {
            if (pointReward.GameMode == gameMode)
            {
                // This is the team's score from GetScoreByTeam, so it is kills minus suicides when
                // Scoring is in Kill mode and points otherwise.
                int teamId = Scoring.Instance.GetTeamId(game.LocalPlayer.PlayerId);
                int localPlayerScore = Scoring.Instance.GetScoreByTeam(teamId);
                float addRewardRivets = localPlayerScore * pointReward.rivetMultiplier;
                float addRewardXP = localPlayerScore * pointReward.xpMultiplier;
                RewardRivets += (int)addRewardRivets;
                RewardXP += (int)addRewardXP;
                break;
            }
        }
        // Apply HoF rivet multiplier
        float multiplier = HoFData.Instance.RivetMultiplier(Profile.Instance.HoFLevel());
        // Only rivets get this multiplier, and the product is truncated to an int.
        RewardRivets = (int)((float)RewardRivets * multiplier);    
    }

    /// <summary>
    /// Reads the profile level and takes rewards from Levels[level - 2], clamped at index 0.
    /// Example: level 5 uses index 3, and levels 1 and 2 both use index 0.
    /// </summary>
    public void GrantLevelUpRewards()
    {
        int finishedLevel = Profile.Instance.Level;
        int newLevelIndex = Mathf.Max( 0, finishedLevel - 2 );
        Tuning.LevelInfo newLevelInfo = Tuning.Instance.Levels[newLevelIndex];

        foreach( Tuning.LevelReward reward in newLevelInfo.Rewards ) 
        {
            switch( reward.type ) {
            case Tuning.LevelRewardType.HardCurrency:
                {
                    Hub.Instance.WalletManager.Credit(reward.quantity, "levelUp");
                }
                break;

            case Tuning.LevelRewardType.SoftCurrency:
                {
                    Profile.Instance.AddSoftCurrency(reward.quantity);
                }
                break;

            case Tuning.LevelRewardType.Inventory:
                {
					// The telemetry event is sent before the item is added to the inventory.
					Telemetry.Event("item/levelup", reward.quantity, new Hashtable() {{"name", reward.name}});
                    Hub.Instance.InventoryManager.AddItem(reward.name, reward.quantity);
                }
                break;
                
            case Tuning.LevelRewardType.SkillPoints:
                {
                    AttributesManager.instance.AddSkillPoints(reward.quantity);
                }
                break;

            // None entries are skipped silently. Any other unhandled type logs an error, and the
            // loop goes on to the next reward.
            case Tuning.LevelRewardType.None:
                break;

            default:
                EB.Debug.LogError("Unknown reward type");
                break;
            }
        }
    }

    /// <summary>
    /// Stores the rewards and the UI override so they can be read later, then adds each valid
    /// reward to the inventory. Invalid rewards are still kept in ChampionshipRewardItems but are
    /// not granted.
    /// </summary>
    public void GrantChampionshipRewards(ChampionshipPrefab.Reward[] rewards, ChampionshipPrefab.Reward uiOverride)
    {
        this.ChampionshipRewardItems = ( rewards != null ) ? rewards : new ChampionshipPrefab.Reward[0];
        this.ChampionshipRewardUiOverride = uiOverride;
        foreach (ChampionshipPrefab.Reward reward in this.ChampionshipRewardItems)
        {
            if (reward.IsValid())
            {
                EB.Debug.Log("Championship - awarding " + reward.quantity + "x " + reward.assetName);
				Telemetry.Event("item/campaign", reward.quantity, new Hashtable() {{"name", reward.assetName}});
                Hub.Instance.InventoryManager.AddItem(reward.assetName, reward.quantity);
            }
        }
    }
}
