/*
 * Keeps a game's attributes as a Hashtable keyed by AttributeType names, with every value stored
 * through ToString. Enum choices are therefore written as names and read back by case-insensitive
 * Enum.Parse. CreateDefault fills each attribute from GetDefault and then sets Mode. GetValue
 * reads the current Sparx game's attributes and falls back to GetDefault when there is no game or
 * no entry. The typed getters parse that string.
 */
using System;
using System.Collections;

public static class GameAttributes
{
	public enum AttributeType
	{
		Version,
		Mode,
		GameMode,
		Level,
		Championship,
		AuxFlags,
		CampaignData,
	}

	public enum ModeType
	{
		SP,
		MP,
		/// <summary>
		/// Deathmatch has the same value as MP, so parsing either name yields MP.
		/// </summary>
		Deathmatch = MP,
	}

	// Older name of the multiplayer mode.
	public static class Mode
	{
		public const ModeType Survival = ModeType.MP;
	}

	public enum GameModeType
	{
		Any,
		DeathMatch,
		TeamDeathMatch,
		KillCount,
		SuddenDeath,
		Tutorial,
	}

	public enum CampaignGameModeType
	{
		Story,
	}

	public enum ChampionshipType
	{
		kOff,
		kOn,
	}

	/// <summary>
	/// Each pair of names shares one bit, so both spellings parse to the same flag.
	/// </summary>
	[Flags]
	public enum AuxFlagsType
	{
		None = 0,
		kResetable = 1,
		ReloadableLevel = 1,
		kDetonationVis = 2,
		BlastVisualization = 2,
		kInfiniteAmmo = 4,
		InfiniteAmmo = 4,
		kTutorialOverride = 8,
	}

	/// <summary>
	/// Both tables are indexed by the GameModeType value, so their order must follow the enum. For
	/// example, Tutorial is 5 and uses the sixth entry.
	/// </summary>
	public static readonly string[] GameModeTitle = { "ID_GAME_ATTRIBUTE_GAMEMODE_ANY", "ID_GAME_ATTRIBUTE_GAMEMODE_DEATHMATCH", "ID_GAME_ATTRIBUTE_GAMEMODE_TEAMDEATHMATCH", "ID_GAME_ATTRIBUTE_GAMEMODE_KILLCOUNT", "ID_GAME_ATTRIBUTE_GAMEMODE_SUDDENDEATH", "ID_GAME_ATTRIBUTE_GAMEMODE_TUTORIAL" };
	public static readonly string[] GameModeIcon = { "icon_any", "icon_deathmatch", "icon_teamdeathmatch", "icon_killcount", "icon_suddendeath", "icon_tutorial" };

	public static string GetDefault(AttributeType type)
	{
		switch (type)
		{
		case AttributeType.Version: return "1";
		case AttributeType.Mode: return ModeType.SP.ToString();
		case AttributeType.GameMode: return GameModeType.DeathMatch.ToString();
		case AttributeType.Championship: return ChampionshipType.kOff.ToString();
		case AttributeType.AuxFlags: return AuxFlagsType.None.ToString();
		}
		// Level and CampaignData have no default and get the empty string.
		return string.Empty;
	}

	public static Hashtable CreateDefault(ModeType mode)
	{
		Hashtable att = new Hashtable();
		foreach (AttributeType type in Enum.GetValues(typeof(AttributeType)))
		{
			att[type.ToString()] = GetDefault(type);
		}
		SetAttribute(AttributeType.Mode, mode, att);
		return att;
	}

	public static void SetAttribute(AttributeType type, object value, Hashtable attributes)
	{
		attributes[type.ToString()] = value.ToString();
	}

	public static AttributeType GetAttribute(string name)
	{
		// A name that is not an AttributeType makes Enum.Parse throw.
		return (AttributeType)Enum.Parse(typeof(AttributeType), name, true);
	}

	public static string[] GetValues(AttributeType type)
	{
		switch (type)
		{
		case AttributeType.Mode: return Enum.GetNames(typeof(ModeType));
		case AttributeType.GameMode: return Enum.GetNames(typeof(GameModeType));
		case AttributeType.Championship: return Enum.GetNames(typeof(ChampionshipType));
		case AttributeType.AuxFlags: return Enum.GetNames(typeof(AuxFlagsType));
		case AttributeType.Level: return Setup.Instance.Levels;
		}
		// Version and CampaignData have no list, so their only choice is the default, for example
		// {"1"} for Version.
		return new string[] { GetDefault(type) };
	}

	public static string GetValue(AttributeType type, Hashtable attributes)
	{
		object value = attributes != null ? attributes[type.ToString()] : null;
		return value != null ? value.ToString() : GetDefault(type);
	}

	// Reads the attribute of the current game (the defaults when there is none).
	public static string GetValue(AttributeType type)
	{
		EB.Sparx.Game game = EB.Sparx.Hub.Instance.GameManager.Game;
		return GetValue(type, game != null ? game.Attributes : null);
	}

	public static string GetLocalizedValue(AttributeType type, string value)
	{
		if (type == AttributeType.GameMode)
		{
			return EB.Localizer.GetString(GameModeTitle[(int)GetGameMode(value)]);
		}
		// Other attributes build a key from the upper-case type name and the upper-case SafeKey of
		// the value. For example, Championship "kOn" gives "ID_GAME_ATTRIBUTE_CHAMPIONSHIP_"
		// followed by that key.
		return EB.Localizer.GetString("ID_GAME_ATTRIBUTE_" + type.ToString().ToUpper() + "_" + EB.StringUtil.SafeKey(value).ToUpper());
	}

	public static ModeType GetMode(string value)
	{
		return (ModeType)Enum.Parse(typeof(ModeType), value, true);
	}

	public static GameModeType GetGameMode(string value)
	{
		return (GameModeType)Enum.Parse(typeof(GameModeType), value, true);
	}

	public static GameModeType GetGameMode()
	{
		return GetGameMode(GetValue(AttributeType.GameMode));
	}

	public static ChampionshipType GetChampionshipMode(string value)
	{
		return (ChampionshipType)Enum.Parse(typeof(ChampionshipType), value, true);
	}

	public static bool IsAuxFlagSet(AuxFlagsType flag)
	{
		// Enum.Parse accepts comma-separated names, so "kResetable, kInfiniteAmmo" gives 5, and
		// testing kInfiniteAmmo (4) is nonzero.
		AuxFlagsType flags = (AuxFlagsType)Enum.Parse(typeof(AuxFlagsType), GetValue(AttributeType.AuxFlags), true);
		return (flags & flag) != 0;
	}

	public static bool IsTutorialGameMode()
	{
		return GetGameMode() == GameModeType.Tutorial;
	}

	public static int GetTeamCount()
	{
		// TeamDeathMatch returns 2; every other mode returns Tuning.MaxPlayers.
		return GetGameMode() == GameModeType.TeamDeathMatch ? 2 : Tuning.MaxPlayers;
	}
}
