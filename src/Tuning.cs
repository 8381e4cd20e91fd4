/*
 * Keeps game-wide tuning values as public fields with in-code defaults, reached through the static
 * Instance that Awake assigns. Awake also numbers the Levels entries from 1 and then locks the
 * instance through Memory. LoadTuningData unlocks it and lets the hub's TuningManager overwrite
 * each public primitive field and four named table fields. It then applies the debug timer
 * overrides and locks the instance again. The nested serializable classes describe per-mode point
 * and placement rewards and per-level XP thresholds with their rewards.
 */
using System;
using System.Reflection;
using EB.Sparx;
using EB;
using UnityEngine;
using System.Text;
using System.Linq;

public class Tuning : MonoBehaviour
{
    /// <summary>
    /// A constant, so it is never loaded. It sizes both reward tables and each PlaceReward bonus
    /// array, giving indices 0 to 3.
    /// </summary>
    public const int MaxPlayers = 4;
    
	/// <summary>
	/// Four colours, with each Color32 converted to a 0–1 Color. NonSerialized keeps the Inspector
	/// from storing it, and as an array it is also skipped by LoadTuningData.
	/// </summary>
	[NonSerialized] public Color[] TeamColors = new Color[] 
	{(Color32)new Color32(237,28, 36,255),
      (Color32)new Color32(55,119,188,255), 
      (Color32)new Color32(253,185,19,255),
      (Color32)new Color32(80, 184,72,255)};

#region Camera
    //-----------------CAMERA SETTING2S---------------//
    public bool     Camera_ZoomOutOnFire;
#endregion

    //----------------COMPILED TUNING SETTINGS--------------//
#region Player

    public float    Player_JumpHeight               = 7.5f;
    /// <summary>
    /// Like every public float, int and bool field here, this default is replaced in LoadTuningData
    /// by the value under "tuning." plus the field name passed through StringUtil.SafeKey.
    /// </summary>
    public float    Player_RunSpeed                 = 7.0f;
    public float    Player_Height                   = 32.0f;
    public float    Player_FlySpeed                 = 7.0f;
    public float    Player_CollisionHeightFrac      = 0.66f;
    public float    Player_CollisionWidthFrac       = 0.66f;
    public float    Player_MaxStepHeight            = 10.0f;
    public float    Player_KillFloor                = -50.0f;
    public float    Player_SpecialIdleWaitMin       = 4.0f;
    public float    Player_SpecialIdleWaitMax       = 7.0f;
    public float    Player_PlayStunnedAtPercentHealth = 25.0f;
    public float    Player_RespawnDelay             = 4.0f;
    public float    Player_MinFallHeight            = 10.0f;
    public float    Player_MaxFallHeight            = 60.0f;
    public float    Player_FallDamageMultiplier     = 10.0f;
	public float	Player_DrownPeriod				= 3.0f;
#endregion

    //Controls
#region Control
    public float    Control_MinPowerActivationDeflection         = 0.2f;
    /// <summary>
    /// Field names double as load keys, so renaming a field, including this spelling, changes the
    /// key LoadTuningData reads for it.
    /// </summary>
    public float    Control_MaxPowerDeactiavationDeflection      = 0.1f;
    public float    Control_PowerMeterDisplayScale              = 10.0f;
    public float    Control_PowerMeterRotationCatchup           = 0.02f;

    
    public float    Control_StopMovingMinAngle                  = 60.0f;
    public float    Control_StopMovingMinDeflection             = 0.5f;
    public float    Control_StartMovingMaxAngle                 = 60.0f;
    public float    Control_StartMovingMinDeflection            = 0.25f;

    public float    Control_StopJumpingMaxAngle                 = 30.0f;
    public float    Control_StopJumpingMaxDeflection            = 0.25f;
    public float    Control_StartJumpingMinAngle                = 45.0f;
    public float    Control_StartJumpingMinDeflection           = 0.5f;

    public float    Control_LateralDeadZone                     = 0.25f;
#endregion
    
#region Camera
	//-----------------CAMERA SETTING2S---------------//
    public float    Camera_OrthoFracMin             = 0.3f;
    /// <summary>
    /// The defaults keep Min ≤ Default ≤ Max (0.3 ≤ 0.65 ≤ 0.975); the phone set below keeps the
    /// same order (0.1 ≤ 0.25 ≤ 0.3).
    /// </summary>
    public float    Camera_OrthoFracDefault         = 0.65f;
    public float    Camera_OrthoFracMax             = 0.975f;
    
    public float    Camera_OrthoFracMinPhone        = 0.1f;
    public float    Camera_OrthoFracDefaultPhone    = 0.25f;
    public float    Camera_OrthoFracMaxPhone        = 0.3f;

	public float 	Camera_OrthoZoomGap				= 0.3f;
    public float    Camera_OrthoFracCatchup         = 3.0f;

	public float 	Camera_ZoomSensitivity 			= 0.005f;
    public float    Camera_TruckSensitivity         = 0.5f;
    
    public bool     Camera_ZoomOnGap                    = true;
    public bool     Camera_ReturnToLocalOnGap           = true;

    public bool     Camera_KeepPlayerOnScreenDuringAim  = true;
    public bool     Camera_CenterPlayerOnMove           = true;
    /// <summary>
    /// A Vector2 is not primitive, so LoadTuningData leaves it at its in-code or Inspector value.
    /// </summary>
    public Vector2  Camera_KeepOnScreenZone             = new Vector2(0.85f, 0.75f); ///< the zone in which to restrict pan over

	public float	Camera_Intro_X_Time				= 3.0f;
	public float	Camera_Intro_Y_Time				= 2.0f;
	public float	Camera_Intro_Z_Time				= 3.0f;
#endregion

#region Gacha
    //-----------------GACHA SETTINGS-----------------//
    public float    Gacha_Attract_TimeToShowItem    = 3f;
    public float    Gacha_Attract_TimeBetweenItems  = 0.3f;
    public float    Gacha_Attract_FadeDuration      = 0.15f;
    
    public float    Gacha_Table_ColorBlendTime      = 0.1f;    
    
    public float    Gacha_Token_ScaleDownTime       = 0.1f;    
    public float    Gacha_Token_ScaleUpTime         = 0.1f;    
    public float    Gacha_Token_LerpTime            = 0.2f;    
    
    /// <summary>
    /// Ints are primitive, so both spin counts are loaded like the float settings. The default
    /// prespin count of 16 is twice the 8 prespins at full speed.
    /// </summary>
    public int      Gacha_Spin_PrespinCount         = 16; //fast spins before slowing down for players turn    
    public int      Gacha_Spin_PrespinsAtFullSpeed  = 8;
    public float    Gacha_Spin_PauseForEachReward   = 0.05f; //pause to give time to see last reward, absorb flickering
    public float    Gacha_Spin_PauseBetweenEachReward=0.05f;
    public float    Gacha_Spin_RewardFadeTime       = 0.03f;
    public float    Gacha_Spin_PauseAndFadeTimeScale= 1.5f;
    public float    Gacha_Spin_FinalRewardPauseTime = 2.5f;
    public float    Gacha_Spin_FinalRewardFadeOutTime=0.2f;
    /// Time the item flies from table to pouch
    public float    Gacha_Spin_RewardFlyOffTime     = 0.3f;

    public float    Gacha_Restock_WaitTime          = 3f;

    //Outro
    public float        Outro_Camera_PlayerZoom         = 0.3f;
    public float        Outro_Camera_HoldTime           = 10.0f;
    public float        Outro_Camera_HoldTime1_Team     = 5.0f;
    public float        Outro_Camera_HoldTime2_Team     = 5.0f;
    public float        Outro_CelebMsg_StartDelay       = 2.0f;
    /// <summary>
    /// Strings are not primitive, so this animation name is never replaced by LoadTuningData.
    /// </summary>
    public string       Outro_CelebAnimName             = "bot_1st_place_celeb01";
    public float        Outro_Camera_OrthoFracCatchup   = 0.2f;
#endregion

#region World
    //World
    public float        World_Gravity               = -50.0f;
    public float        World_DurationTillStop      = 0.2f;             
    public float        World_Brake                 = 0.95f;
    public float        World_DistanceThreshold     = 8.0f;
#endregion

#region Projectile

#endregion

#region  Body            
    //Damage Rules
    //below min velocity no velocity is applied, and not damage is taken
    //MinVelocity is alwyas assumed to be below MaxVelocity
    public float        Body_MinDamageSpeed         = 5.0f;   
    /// <summary>
    /// At the defaults the damage band runs from 5 to 10.
    /// </summary>
    public float        Body_MaxDamageSpeed         = 10.0f;                 
    public float        Body_DamageMultiplier       = 10.0f;
#endregion

#region Timer
    /// <summary>
    /// QuickGame or TurboGame overwrites this after loading, with 25 or 10.
    /// </summary>
    public float        Timer_Countdown             = 5.0f;
    public float        Timer_Countdown2Player      = 5.0f;
    public float        Timer_Gap                   = 1.0f;
    public float        Timer_Fire_Truncate         = 4.0f; ///< continue fire at the start of the game

    public float        Timer_Countdown_AI          = 10.0f;
    public float        Timer_Countdown_AI_DeathMatch                 = 10.0f;
    public float        Timer_Countdown_AI_TeamDeathMatch             = 10.0f;
	public float        Timer_Countdown_AI_KillCount				  = 10.0f;
	public float		Timer_Countdown_AI_SuddenDeath				  = 10.0f;
			   
    /// <summary>
    /// QuickGame or TurboGame overwrites this after loading, with 30 or 10.
    /// </summary>
    public float        Timer_DeathMatch            = 60.0f;     ///< deathmatch timer with vault open late game
    public float        Timer_TutorialDeathMatch    = 180.0f;    ///< deathmatch for tutorial where vault open is skipped

    public float        Timer_ShowYourTurn          = 2.0f;
    public bool         Timer_ShowOthersTurn        = true;
    public float        Timer_CratePickup           = 3.0f;

    public float        Timer_Multiplier            = 3.0f;         ///< seconds remaining for the multipler to come into effect
    public float        Timer_SuddenDeath           = 300f;
	/// <summary>
	/// 5 × 60 = 300, the same value as Timer_SuddenDeath.
	/// </summary>
	public float		Timer_KillCount				= 5*60.0f;

#endregion

#region TrialPay
    
    public bool         TrialPay_Enabled            = true; ///< disabling this disables TrialPay
    
    /// <summary>
    /// Being a string, this is skipped by LoadTuningData's primitive pass and keeps its in-code or
    /// Inspector value.
    /// </summary>
    public string       TrialPay_Countries          = "all"; ///< can be a string of 3 letter country codes separated by commas, EG: "usa,gbr,hbr", eg. 
    
    public int          TrialPay_Time               = 604800; ///< The time interval for classifying a user as a trial payer. 
#endregion
        
#region Bot
    
#endregion

#region Chat
    public float            Chat_MessageDuration    = 10;
    public float            Chat_MessageFadeTime    = 2;
#endregion
    
    //LOOT
    public float Loot_PreSuckPeriod = 2.0f;	//Time to wait before going into sucking mode
	
	//MESSAGE
	public float DeathMessage_Duration = 3;
    
    public int DefaultRivets = 2000;
    public float HUD_KeySizeRelativeToPlayer = 0.75f;
    
    //Scoring
    public int      Scoring_Points_Kill                                 = 250;
    public int      Scoring_Points_Suicide                              = -250;

    public float    Scoring_Bonus_Multiplier_Timer                      = 2f;
    public int      Scoring_Bonus_Multiplier_Max                        = 5;
    public float    Scoring_Championship_SuddenDeath_TimerBonusMultiplier= 100f;
	
	/// <summary>
	/// Stored as a float even though it is compared in whole kills.
	/// </summary>
	public float	Scoring_KillCountTo_Win								= 5f;


    //Results Timers
    public float    BackToLobbyTimer                                    = 10.0f;
    public float    LevelUpTimer                                        = 5.0f;
    public float    TutorialDoneTimer                                   = 5.0f;
    public float    NewHighScoreTimer                                   = 3.0f;
    public float    GameStartTimer                                      = 15.0f;
    public float    FullPlayersTimer                                    = 5.0f;    
    public float    LockoutTime                                         = 3.0f;
    
    //ProjectileIndicator
    public float    ProjectileIndicatorZDepth                           = -10.0f;
    
    //Big Arrows
    public float    bigarrow_uiAmplitude                                = 30;
    /// <summary>
    /// BigArrow reads these. Amplitude, speed and squish apply to both arrow types, while the scale
    /// is chosen by arrow type (2 for UI, 1 for World).
    /// </summary>
    public float    bigarrow_uiSpeed                                    = 5;
    public float    bigarrow_uiSquish                                   = 0.05f;
    public float    bigarrow_uiScale                                    = 2;
    public float    bigarrow_worldScale                                 = 1;
    
    //Spawn/Respawn
    public float    Respawn_MinDistance                                 = 2;    
   
	public float UpgradeUI_TimeToDoLerp			= 0.3f;
	public float UpgradeUI_TimeToDoSineWave		= 2.0f;
	public float UpgradeUI_TimeBetweenWheelAndBar= 0.5f;
	public float UpgradeUI_NumSineWaveOscillations=4.0f;
	public float UpgradeUI_ColorSwapDuration	= 0.5f;
	public float UpgradeUI_TimeToShowResponsePanel=2.5f;
	
	public float UpgradeUI_SpinTimeBeforeDecay		= 2f;
	public float UpgradeUI_SpinVelocity				= 1;
	public float UpgradeUI_SpinVelocityDecay		= 0.98f;
	public float UpgradeUI_SpinMinVelocity			= 0.25f;
	
	/// <summary>
	/// Vector3 and Color fields such as these are not loaded from tuning data.
	/// </summary>
	public Vector3 UpgradeUI_WheelTop;
	public Vector3 UpgradeUI_WheelBottom;
	public Color UpgradeUI_UpgradeColor	= Color.white;
	
	/// <summary>
	/// Starts empty. As an array it is not touched by LoadTuningData.
	/// </summary>
	public float[] UpgradeBracketStringTiers = new float[0];
    
    //Vault
    public int Vault_TimerIntervalSeconds               =300;
    public int Vault_TimerExpiryMinutesReminder         = 60;  ///< 1 hour reminder
    
    //Chests
    public float    Chest_ChanceToSpawn                 = 0.25f;
    public float    Chest_ChanceToSpawnChampionship     = 0.1f;
    
    //StorePage - Tints
    public Color    ColorTint_Owned                     = Color.red;
    public Color    ColorTint_Store                     = Color.cyan;
    public string   RateInventoryObject                 = "The NBB";    
    public int      RateInventoryCount                  = 3;
    
    public Color    ColorTint_Tier1                     = Color.gray;
    public Color    ColorTint_Tier2                     = Color.yellow;
    public Color    ColorTint_Tier3                     = Color.green;
    public Color    ColorTint_Tier4                     = Color.magenta;
    public Color    ColorTint_Tier5                     = Color.red;
    public Color    ColorTint_Tier6                     = Color.white;
    public Color    ColorTint_Championship              = Color.red;
    /// <summary>
    /// Channels are divided by 256, so 180 becomes about 0.703, 96 about 0.375 and 247 about 0.965.
    /// </summary>
    public Color    ColorTint_Epic                      = new Color(180f/256f, 96f/256f, 247f/256f);
    

    // the location of the damage text offset to the player
    public Vector3 DamageTextOffset                     = new Vector3(0,75,0);

    public float    KeyDamageRespawnThreshold           = 1000000f;

	#region Energy
	/// <summary>
	/// 3600 seconds is one hour.
	/// </summary>
	public int		GrantEnergyInSecs					= 3600;
	public bool		NoEnergyShowMultiplayer				= true;
	public int		EnergyStartMax						= 3;
	public int		EnergyUpgradedMax					= 5;
    public int      EnergyRefillCost                    = 20;
	public int		EnergyUpgradeCost					= 100;
	#endregion

    public int    DailyRewardsResetTime24HUTC           = 9;  
    
    // Impulse Weapon Sale

    public float    ImpulseWeaponSalePurchaseDiscount   = 0.15f;
    public float    ImpulseWeaponSaleUnlockDiscount     = 0.15f;  
    public int      ImpulseWeaponPopupDurationSecs      = 20;
   
    // Revenge Sale
    public float    RevengeSaleDiscount                 = 0.3f;  
    public int      RevengeSalePopupDurationSecs        = 20;
    public int      RevengeSaleGapNumberOfGames         = 5;
    public float    RevengeSaleProbability              = 0.2f;
    public float    RevengeSaleMinimumGameTimeSecs      = 30f;
    public int      RevengeSaleMaxFrequencyPerGame      = 2;
    

    
    /// <summary>
    /// Inaccuracy limits for adaptive bots based on championship id
    /// Bot aiming to player, not to target position.
    /// </summary> 
    public float    MaxInaccuracyforBotsBronze          = 60.0f;
    public float    MaxInaccuracyforBotsSilver          = 30.0f;
    public float    MaxInaccuracyforBotsGold            = 10.0f;

    /// <summary>
    /// Number of consecutive championship losses before the base championship popup content includes a random contextual section
    /// </summary> 
    public int      ConsecutiveChampionshipLossesForContextualPopups = 5;
    
    
    /// <summary>
    /// How much the Facebook Global Leaderboard count is multiplied by when grabbing it from prefs
    /// </summary> 
    public int      ChampionshipFacebookGlobalLeaderboardCountMultiplier = 10;
    
    //Matchmaking
    public bool     Matchmaking_EnableRandom;
    public bool     Matchmaking_EnableLevelSelect;
    public bool     Matchmaking_EnableTeamDeathMatch;
    public bool     Matchmaking_EnableKillCount;
    public bool     Matchmaking_EnableSuddenDeath;
    
    public float    StoreUnlock_RemovePadlockFaderDelay;
    
    /// <summary>
    /// ExtraFloat1 backs IdleTurnKickCount, and each of these floats is loaded like any other
    /// primitive field.
    /// </summary>
    public float    ExtraFloat1;
    public float    ExtraFloat2;
    public float    ExtraFloat3;
    public float    ExtraFloat4;
    public float    ExtraFloat5;
    public float    ExtraFloat7;
    public float    ExtraFloat8;
    public float    ExtraFloat9;
    public float    ExtraFloat10;
    
    /// <summary>
    /// Not primitive, so LoadTuningData loads it by name from "tuning.skillpointsdata".
    /// </summary>
    public AttributesManager.AttributesTunable SkillPointsData = null;
	
	/// <summary>
	/// The short Tag names map serialized keys m, r and x onto these fields. The table of these is
	/// loaded from "pointrewards".
	/// </summary>
	[System.Serializable][EB.Serializable(Tag = "pointreward")]
	public class PointReward
	{
	    [EB.Serializable(Tag = "m")] public GameAttributes.GameModeType GameMode;
		[EB.Serializable(Tag = "r")] public float rivetMultiplier;
		[EB.Serializable(Tag = "x")] public float xpMultiplier;
	}
	
	[System.Serializable][EB.Serializable(Tag = "placereward")]
	public class PlaceReward
	{
	    [EB.Serializable(Tag = "m")] public GameAttributes.GameModeType GameMode;
		/// <summary>
		/// Each array gets MaxPlayers (4) zeroed slots by default. The table of these is loaded
		/// from "placerewards".
		/// </summary>
		[EB.Serializable(Tag = "r")] public int[] rivetBonus = new int[MaxPlayers];
		[EB.Serializable(Tag = "x")] public int[] xpBonus = new int[MaxPlayers];
	}
	
	/// <summary>
	/// Both arrays start with four null entries, which stay null unless LoadTuningData fills them.
	/// </summary>
	public PointReward[] PointRewardTable = new PointReward[MaxPlayers];
	public PlaceReward[] PlaceRewardTable = new PlaceReward[MaxPlayers];
	
	public int ItemLevelling_MaxLevel = 5;
	/// <summary>
	/// Three ascending thresholds: 0, 3 and 7.
	/// </summary>
	public int[] ItemLevelling_HudRange = new int[] {0, 3, 7};

    #region Level/Rewards    
    public enum LevelRewardType
    {
        //IMPORTANT: This enumeration must be the same as in the server.
        SoftCurrency                = 0,        
        /// <summary>
        /// Values are pinned explicitly. None follows HardCurrency, Inventory and SkillPoints and
        /// takes 4 implicitly.
        /// </summary>
        HardCurrency                = 1,        
        Inventory                   = 2,        
        SkillPoints                 = 3,
        None
    }
    
    [System.Serializable][EB.Serializable(Tag = "levelreward")]
    public class LevelReward
    {
        [EB.Serializable(Tag = "q")] public int           quantity;
        [EB.Serializable(Tag = "n")] public string        name;
        [EB.Serializable(Tag = "t")] public LevelRewardType  type = LevelRewardType.None;
    }

    [System.Serializable][EB.Serializable(Tag = "levelinfo")]
    public class LevelInfo
    {
        /// <summary>
        /// Has no Serializable tag, so loaded data does not set it. Awake assigns it from the array
        /// position.
        /// </summary>
        public int Level
        {
            get;
            set;
        }

        public string Name
        {
            // Builds the localization key from Level, for example level 3 looks up "ID_LEVEL_3".
            get { return EB.Localizer.GetString("ID_LEVEL_" + Level); }    
        }

        
        [EB.Serializable(Tag = "x")] public int           XP;        
        [EB.Serializable(Tag = "b")] public int           Bucket;
        [EB.Serializable(Tag = "r")] public LevelReward[] Rewards;
    }

    /// <summary>
    /// Twelve default levels: XP rises from 0 to 11000 in steps of 1000, and Bucket goes 1, 2, 3 in
    /// groups of four. Array index i holds level i + 1.
    /// </summary>
    public LevelInfo[] Levels = new LevelInfo[] 
	{
		new LevelInfo{ Bucket = 1 },
		new LevelInfo{ XP = 1000, Bucket = 1 },
		new LevelInfo{ XP = 2000, Bucket = 1 },
		new LevelInfo{ XP = 3000, Bucket = 1 },
		new LevelInfo{ XP = 4000, Bucket = 2 },
		new LevelInfo{ XP = 5000, Bucket = 2 },
		new LevelInfo{ XP = 6000, Bucket = 2 },
		new LevelInfo{ XP = 7000, Bucket = 2 },
		new LevelInfo{ XP = 8000, Bucket = 3 },
		new LevelInfo{ XP = 9000, Bucket = 3 },
		new LevelInfo{ XP = 10000, Bucket = 3 },
		new LevelInfo{ XP = 11000, Bucket = 3 }
	};
    
    /// <summary>
    /// Converts the 1-based level to an index and clamps it. Level 1 gives index 0, levels 0 and
    /// below give index 0, and level 20 gives index 11 with the twelve defaults.
    /// </summary>
    public LevelInfo GetLevelInfo(int level){
        level = Mathf.Clamp( level-1, 0, Levels.Length-1 );
        return Levels[level];
    }
    #endregion

    // if name change cost exceeds this threshold then allow to change name for 0 hard-currency
    public int NameChangeCost = 50;
    public int HiddenSoftCostThreshold = 999999;

	/// <summary>
	/// The cast truncates, so an ExtraFloat1 of 2.9 returns 2.
	/// </summary>
	public int IdleTurnKickCount
	{
	    get
	    {
	        return (int)ExtraFloat1;
	    }
	}

    /// <summary>
    /// Singleton instance reference
    /// </summary>
    public static Tuning Instance { get; private set; }
    /// <summary>
    /// A second instance logs an error but still replaces Instance, so the last one to wake wins.
    /// Levels are numbered before _Lock runs.
    /// </summary>
    [HideInInspector] void Awake()
    {
    	if (Tuning.Instance != null)
    	{
    		EB.Debug.LogError("Multiple tuning classes! Did you add the script to setup?");
    	}
        Instance = this;
        
        //Bind the level into its own member. This is purely to make sanity checking easier when
        //making tuning edits.
        for ( int i=0; i<Levels.Length; i++ )
        {
            Levels[i].Level = (i+1);
        }
        
        _Lock();
    }
    
    /// <summary>
    /// Loads the tuning data from the data file
    /// </summary>
    public void LoadTuningData()
    {
        // Awake left the instance locked, so it is unlocked before any field is written. The
        // closing _Lock restores the lock after the overrides.
        _Unlock();
        {
        	// bind
        	TuningManager tm = Hub.Instance.TuningManager;
        	// parse all fields
        	foreach(FieldInfo fi in GetType().GetFields (BindingFlags.Public | BindingFlags.Instance))
        	{
        	    // Primitive types (bool, int, float) are checked first. String, vector, colour and
        	    // other array fields are loaded only if named below.
        	    if (fi.FieldType.IsPrimitive)
        	    {
        	        string path = "tuning." + StringUtil.SafeKey(fi.Name);
        	        tm.Apply(this, fi, path);        	        
        	    }
            	else if (fi.Name == "Levels")
            	{
            		string path = "levels";
            		tm.Apply(this, fi, path);
            	}
            	else if (fi.Name == "PointRewardTable") 
            	{
            		string path = "pointrewards";
            		tm.Apply(this, fi, path);
            	}
            	else if (fi.Name == "PlaceRewardTable") 
            	{
            		string path = "placerewards";
            		tm.Apply(this, fi, path);
            	}
            	else if (fi.Name == "SkillPointsData")
            	{
            	    string path = "tuning.skillpointsdata";
            	    tm.Apply(this, fi, path);
            	}
            }        
        }

        //QuickGame switches between 30s/30s
        //TurboGame switches between 10s/10s
        if (DebugSettings.QuickGame)
        {
            // These run after loading, so they beat loaded values. TurboGame is checked second, so
            // with both flags set both timers end at 10.
            Timer_DeathMatch = 30f;
            Timer_Countdown = 25f;
        }

        if (DebugSettings.TurboGame)
        {
            Timer_DeathMatch = 10f;
            Timer_Countdown = 10f;
        }
        
        _Lock();
    }
	
	/// <summary>
	/// Locks the tuning data class instance
	/// </summary>
	static void _Lock()
	{
		// Acts on the static Instance, which Awake assigns before its first call.
		Memory.Lock(Instance, true);		
	}
	
	/// <summary>
	/// Unlocks the tuning data class instance
	/// </summary>
	static void _Unlock()
	{
		Memory.Unlock(Instance);
	}

    public Color GetTierColor(int tier)
    {
        // Tiers 1 to 6 map to their tint. Any other value, such as 0, 7 or a negative number,
        // gives white, the same as Tier6's default.
        switch (tier)
        {
            case 1: return ColorTint_Tier1;
            case 2: return ColorTint_Tier2;
            case 3: return ColorTint_Tier3;
            case 4: return ColorTint_Tier4;
            case 5: return ColorTint_Tier5;
            case 6: return ColorTint_Tier6;
            default:
                return Color.white;
        }
    }
}
