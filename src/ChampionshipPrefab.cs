/*
 * Configures and launches a local single-player championship stage from this component's settings.
 * Play first applies the tuning section named after the GameObject onto the fields. It then builds
 * default single-player attributes marked as championship with the given mode and level, and
 * records the prefab and player spawn point as campaign attributes. It pushes the AI loadout and
 * behaviour values into AISimple's static fields and adds an AI player for each non-null character
 * prefab before creating and starting the game. Reward and CompletionAward are tagged data holders
 * that Division.Stage uses for its rewards.
 */
using UnityEngine;
using System.Collections;
using EB;
using EB.Sparx;

[SerializableAttribute(Tag = "chp")]
public class ChampionshipPrefab : MonoBehaviour
{
    [System.Serializable]
    [SerializableAttribute(Tag = "rw")]
    public class Reward
    {
        [SerializableAttribute(Tag = "q")]
        public int quantity;

        [SerializableAttribute(Tag = "n")]
        public string assetName = string.Empty;

        /// <summary>
        /// A reward counts only with a non-empty asset name and a positive quantity.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(assetName) && quantity > 0;
        }
    }

    [System.Serializable]
    [SerializableAttribute(Tag = "ca")]
    public class CompletionAward
    {
        [SerializableAttribute(Tag = "xp")]
        public int XP;

        [SerializableAttribute(Tag = "rv")]
        public int Rivets;

        /// <summary>
        /// Valid when either amount is positive, so an award with only rivets still counts.
        /// </summary>
        public bool IsValid()
        {
            return XP > 0 || Rivets > 0;
        }
    }

    [SerializableAttribute(Tag = "aii")]
    public int AdvancedInventoryIndex;

    [SerializableAttribute(Tag = "oap")]
    public bool onlyAttackPlayer;
    
    [NoSerializeAttribute]
    public CharacterPrefab[] AiPlayers = new CharacterPrefab[0];

    [SerializableAttribute(Tag="aisp")]
    public string[] AiSpawnPoints = new string[0];

    [SerializableAttribute(Tag = "ainv")]
    public SinglePlayerPrefab.Loadout[] AiInventory = new SinglePlayerPrefab.Loadout[0];

    [SerializableAttribute(Tag = "aist")]
    public int AdvancedInventoryScoreThreshold = 1000;

    [SerializableAttribute(Tag="psp")]
	public string PlayerSpawnPointName = string.Empty;

    [NoSerializeAttribute]
    public CampaignCinematic[] Cinematic = new CampaignCinematic[0];

    public void Play(string levelName, GameAttributes.GameModeType gameModeType)
    {
        // Tuning is applied first so the AI and spawn values read below come from the tuned
        // section.
        LoadTuningData();

        FacebookPortraitManager.FlushAll();
		GameManager gm = Hub.Instance.GameManager;

        GameManager.LocalCreateGameParams createGameParams = new GameManager.LocalCreateGameParams();
        createGameParams.Attributes = GameAttributes.CreateDefault(GameAttributes.ModeType.SP);
        // This writes a static HUD setting, so the change is seen by every later reader, not only
        // this game.
        GameHUD._settings._eVisFlags = GameHUD.Settings.Visibility.kBoosts;
        GameAttributes.SetAttribute(GameAttributes.AttributeType.Championship, GameAttributes.ChampionshipType.kOn, createGameParams.Attributes);
        GameAttributes.SetAttribute(GameAttributes.AttributeType.GameMode, gameModeType, createGameParams.Attributes);
        GameAttributes.SetAttribute(GameAttributes.AttributeType.Level, levelName, createGameParams.Attributes);

        createGameParams.PlayerAttributes = Misc.CreatePlayerAttributes();

        createGameParams.CampaignAttributes = new Hashtable();
        createGameParams.CampaignAttributes["sp_prefab"] = this.name;
        createGameParams.CampaignAttributes["sp_spawnpoint"] = this.PlayerSpawnPointName;

        // AI settings go into static fields on AISimple rather than per player, so all AI in the
        // game share this loadout, target rule and threshold; they are set before the game is
        // created.
        AISimple.SetLoadout(AiInventory);
        AISimple.onlyAttackPlayer = onlyAttackPlayer;
        AISimple._AdvancedInventoryIndex = AdvancedInventoryIndex;
        AISimple._AdvancedInventoryThreshold = this.AdvancedInventoryScoreThreshold;
        // AiPlayers and AiSpawnPoints pair by index: null prefabs are skipped, and an AI without a
        // matching spawn-point entry gets an empty spawn name.
        for (int i = 0; i < AiPlayers.Length; ++i)
        {
            CharacterPrefab aiPlayer = AiPlayers[i];
            if (aiPlayer == null)
                continue;

            string spawnPointName = string.Empty;
            if (i < AiSpawnPoints.Length)
            {
                spawnPointName = AiSpawnPoints[i];
            }
			EB.Debug.Log("Adding AI player");

            createGameParams.AddAIPlayer(aiPlayer.CreatePlayerAttributes(spawnPointName));
        }

        Game game = gm.CreateLocalGame(createGameParams);
        Hub.Instance.InventoryManager.ClearOverride();
        game.Start();
    }

    public void LoadTuningData()
    {
		TuningManager tm = Hub.Instance.TuningManager;
        // The key uses the GameObject's name, so an object named X reads section
        // championship_stage_prefab.X; Play stores the same name under sp_prefab.
        string tuningSectionKey = "championship_stage_prefab." + gameObject.name.ToString();
        tm.Apply(this, tuningSectionKey);
    }
}
