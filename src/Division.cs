/*
 * Defines a championship division as an ordered array of stages. Each stage carries its level,
 * game mode, time, prefab name, reward lists, score thresholds and three completion awards read
 * from tuning, plus story data set on assets. A stage rates a result by points, or by kills in
 * kill-count mode, against inclusive silver and gold thresholds. GetStarsFor and GetAwards use the
 * same comparison, so 0, 1 and 2 stars line up with the bronze, silver and gold awards.
 */
using UnityEngine;
using System.Collections.Generic;
using EB;


[SerializableAttribute(Tag = "div")]
public class Division : MonoBehaviour
{

    [System.Serializable]
    [SerializableAttribute(Tag = "stg")]
    public class Stage
    {
        /// <summary>
        /// Serialized from tuning
        /// </summary>

        [SerializableAttribute(Tag = "lvl")]
        public string _level;

        [SerializableAttribute(Tag = "gm")]
        public GameAttributes.GameModeType _mode;

        [SerializableAttribute(Tag = "gt")]
        public int gameTime;

        [SerializableAttribute(Tag = "pf")]
        public string _championshipPrefab;

        [SerializableAttribute(Tag = "ftro")]
        public ChampionshipPrefab.Reward _firstTimeRewardUiOverride;

        [SerializableAttribute(Tag = "rgro")]
        public ChampionshipPrefab.Reward _regularRewardUiOverride;

        [SerializableAttribute(Tag = "ftr")]
        public ChampionshipPrefab.Reward[] _firstTimeRewards = new ChampionshipPrefab.Reward[0];

        [SerializableAttribute(Tag = "rgr")]
        public ChampionshipPrefab.Reward[] _regularRewards = new ChampionshipPrefab.Reward[0];

        [SerializableAttribute(Tag = "sst")]
        public int _silverScoreThreshold;

        [SerializableAttribute(Tag = "gst")]
        public int _goldScoreThreshold;

        [SerializableAttribute(Tag = "a0")]
        public ChampionshipPrefab.CompletionAward _bronzeAward;

        [SerializableAttribute(Tag = "a1")]
        public ChampionshipPrefab.CompletionAward _silverAward;

        [SerializableAttribute(Tag = "a2")]
        public ChampionshipPrefab.CompletionAward _goldAward;

        /// <summary>
        /// Serialized from assets
        /// </summary>
        [NoSerializeAttribute]
        public StoryBuilder worldStory;

        [NoSerializeAttribute]
        public StoryBuilder introStory;

        [NoSerializeAttribute]
        public OutroStoryCharacters outroStory;

        /// <summary>
        /// Gold is tested first: with silver 1000 and gold 2000, a score of 1500 gets the silver
        /// award, 2000 the gold one and 999 the bronze.
        /// </summary>
        public void GetAwards(int points, int kills, out int rivets, out int xp)
        {
            int scoreToUse = (_mode == GameAttributes.GameModeType.KillCount)?kills:points;
            if (scoreToUse >= _goldScoreThreshold)
            {
                xp = _goldAward.XP;
                rivets = _goldAward.Rivets;
            }
            else if (scoreToUse >= _silverScoreThreshold)
            {
                xp = _silverAward.XP;
                rivets = _silverAward.Rivets;
            }
            else
            {
                xp = _bronzeAward.XP;
                rivets = _bronzeAward.Rivets;
            }
        }

        /// <summary>
        /// Uses the same threshold order as GetAwards and returns at most 2 stars.
        /// </summary>
        public int GetStarsFor(int points, int kills)
        {
            int scoreToUse = (_mode == GameAttributes.GameModeType.KillCount) ? kills : points;

            if (scoreToUse >= _goldScoreThreshold)
            {
                return 2;
            }
            else if (scoreToUse >= _silverScoreThreshold)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Applies the same checks as Reward.IsValid, plus a null check on the field.
        /// </summary>
        public bool HasFirstTimeRewardUiOverride()
        {

            return _firstTimeRewardUiOverride != null &&
                   !string.IsNullOrEmpty(_firstTimeRewardUiOverride.assetName) &&
                   _firstTimeRewardUiOverride.quantity > 0;
        }

        public bool HasRegularRewardUiOverride()
        {
            return _regularRewardUiOverride != null &&
                   !string.IsNullOrEmpty(_regularRewardUiOverride.assetName) &&
                   _regularRewardUiOverride.quantity > 0; 
        }
    }

    /// <summary>
    /// Stage defines no Equals override, so this finds the stage by reference and returns -1 when
    /// it is not in _stages.
    /// </summary>
    public int FindIndexForStage(Stage stage)
    {
        return System.Array.FindIndex<Stage>(_stages, obj => obj.Equals(stage));
    }

    [System.Serializable]
    public class StoryCharacters
    {
        public speakerSide side;
        public GameObject _Speaker;
        public string[] animationForBots = new string[0];

        public enum speakerSide
        {
            Left,
            Right,
        }
    }

    [System.Serializable]
    public class StoryBuilder
    {
        public List<StoryCharacters> storycharacters = new List<StoryCharacters>();
    }

    [System.Serializable]
    public class OutroStoryCharacters
    {
        /// <summary>
        /// Separate speaker lists are kept for the winning and the losing outcome.
        /// </summary>
        public state win;
        public state lose;

        [System.Serializable]
        public class state
        {
            public List<StoryCharacters> storycharacters = new List<StoryCharacters>();
        }
    }

    [SerializableAttribute(Tag = "st")]
    public Stage[] _stages;
}
